namespace ObreNia.Desktop.ViewModels.Dialogs;

using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using ObreNia.Desktop.Models.Api;

public sealed class CourierFormDialogViewModel : DialogContentBase {
    public string Tckn { get; set; } = string.Empty;
    public string Iban { get; set; } = string.Empty;
    public string MaskedHint { get; init; } = string.Empty;
    /// <summary>
    /// Init-only, so whether the form creates or edits a courier is fixed once the dialog is built.
    /// </summary>
    public bool IsEdit { get; init; }

    // Ehliyet.
    public string LicenseNumber { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so the date picker can start empty until an expiry date is entered.
    /// </summary>
    public DateTime? LicenseExpires { get; set; }
    /// <summary>
    /// Getter-only, so bindings keep one collection instance and follow changes through its
    /// notifications.
    /// </summary>
    public ObservableCollection<SelectableText> LicenseClasses { get; }
    public IAsyncRelayCommand PickLicenseFrontCommand { get; }
    public string? LicenseFrontName { get; set; }
    public bool HasExistingFront { get; init; }
    public IAsyncRelayCommand PickLicenseBackCommand { get; }
    public string? LicenseBackName { get; set; }
    public bool HasExistingBack { get; init; }

    // Adli sicil.
    public IAsyncRelayCommand PickCriminalRecordCommand { get; }
    public string? CriminalRecordName { get; set; }
    public bool HasExistingCriminal { get; init; }
}
