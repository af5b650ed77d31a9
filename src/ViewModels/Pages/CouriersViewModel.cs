/*
 * Shows a company's couriers in a searchable table, wrapping each API courier record in a row
 * model that derives display text, a blood-group badge, status and document flags. Activation
 * fetches the list and sorts it by name using Turkish case-insensitive rules. It then hands the
 * rows to the table and starts photo downloads in the background, with at most four running at
 * once. The add, edit, toggle and delete commands first open a form or confirmation dialog and, on
 * success, reload the whole list by calling ActivateAsync again. The toggle and delete commands
 * also raise a couriers-changed event.
 */
using System.Globalization;
using System.IO;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.ViewModels.Dialogs;
using ObreNia.Desktop.ViewModels.Common;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ObreNia.Desktop.ViewModels.Pages;

/// <summary>Tek bir kurye satırı: API modeline sarar, telefonu biçimlendirir, rozet metinlerini hesaplar.</summary>
public sealed partial class CourierRowViewModel : ViewModelBase
{
    /// <summary>
    /// Stays null until LoadPhotoAsync decodes a downloaded image, so rows without a photo keep
    /// showing their initials.
    /// </summary>
    [ObservableProperty] private Avalonia.Media.IImage? _photo;
    public CourierRowViewModel(CourierDto courier) => Courier = courier;

    public CourierDto Courier { get; }

    public Guid Id => Courier.Id;
    public string Name => Courier.FullName;
    public string Initials => CourierItemViewModel.MakeInitials(Courier.FullName);
    public string Email => Courier.Email ?? "";
    public string PhoneText => Format.Phone(Courier.Phone);
    public string VehicleText => TurkishLabels.Vehicle(Courier.VehicleType);
    public string LicenseText => string.IsNullOrWhiteSpace(Courier.DriverLicenseClasses) ? "-" : Courier.DriverLicenseClasses!;

    /// <summary>
    /// A blood group counts as present only when its value matches one of the entries in
    /// TurkishLabels.BloodGroups; any other value shows the missing badge instead.
    /// </summary>
    public bool HasBloodGroup => TurkishLabels.BloodGroups.Any(x => x.Value == Courier.BloodGroup);
    public bool IsBloodGroupMissing => !HasBloodGroup;
    public string BloodGroupText => HasBloodGroup ? TurkishLabels.BloodGroup(Courier.BloodGroup) : "";
    public string BloodGroupMissingText => "Kan grubu eksik";

    public bool IsActive => Courier.Status == (int)CourierStatus.Active;
    public string StatusText => IsActive ? "Aktif" : "Pasif";
    public string ToggleTip => IsActive ? "Pasife al" : "Aktifleştir";
    /// <summary>
    /// Toggling is allowed only for Ready or Active couriers: ToggleActiveAsync deactivates an
    /// Active courier and activates a Ready one.
    /// </summary>
    public bool CanToggle => Courier.Status is (int)CourierStatus.Ready or (int)CourierStatus.Active;

    public bool HasLicenseFront => Courier.HasLicenseFront;
    public bool HasLicenseBack => Courier.HasLicenseBack;
    public bool HasCriminalRecord => Courier.HasCriminalRecord;
    /// <summary>
    /// Only the license front and the criminal record are checked, so a courier with just a license
    /// back image still counts as having no documents.
    /// </summary>
    public bool NoDocuments => !HasLicenseFront && !HasCriminalRecord;

    /// <summary>
    /// The raw phone and the formatted PhoneText are both included, so a search matches either
    /// form; a null Email or Phone joins as an empty string.
    /// </summary>
    public string SearchText => string.Join(
        ' ', Courier.FullName, Courier.Email, Courier.Phone, PhoneText);

    public bool HasPhoto => Photo is not null;
    public bool HasNoPhoto => Photo is null;

    /// <summary>
    /// HasPhoto and HasNoPhoto are computed from Photo, so they need their own change notifications
    /// each time Photo is set.
    /// </summary>
    partial void OnPhotoChanged(Avalonia.Media.IImage? value)
    {
        OnPropertyChanged(nameof(HasPhoto));
        OnPropertyChanged(nameof(HasNoPhoto));
    }
}

public sealed partial class CouriersViewModel : PageViewModel
{
    public CouriersViewModel(AppServices services) : base(services)
    {
        Table = new TableViewModel<CourierRowViewModel>(r => r.SearchText, 10);
    }

    public override string Title => "Kuryelerim";
    public override string Description => "Firmanıza bağlı kuryeleri ekleyin, düzenleyin ve belgelerini yönetin";

    public TableViewModel<CourierRowViewModel> Table { get; }

    /// <summary>
    /// The delegate returns the API error on failure and null on success, and LoadAsync receives
    /// that value.
    /// </summary>
    public override Task ActivateAsync() => LoadAsync(async () =>
    {
        var outcome = await Services.Api.ListCouriersAsync();
        if (!outcome.IsSuccess) return outcome.Error;

        // A tr-TR comparer sorts letters such as ç, ş and İ in Turkish alphabetical order and
        // ignores case under Turkish rules.
        var rows = outcome.Value!
            .OrderBy(x => x.FullName, StringComparer.Create(System.Globalization.CultureInfo.GetCultureInfo("tr-TR"), ignoreCase: true))
            .Select(x => new CourierRowViewModel(x))
            .ToList();

        Table.SetItems(rows);
        // Sayfa açılınca fotoğrafları arka planda çekip dolduruyoruz.
        foreach (var row in rows.Where(r => r.Courier.HasPhoto)) _ = LoadPhotoAsync(row);
        // Reached without awaiting the photo tasks, so the list appears first and each photo fills
        // in as it arrives.
        return null;
    });

    /// <summary>
    /// A single gate shared by every LoadPhotoAsync call, including calls from repeated
    /// activations, so at most four photo downloads run at once.
    /// </summary>
    private readonly SemaphoreSlim _photoGate = new(4);

    private async Task LoadPhotoAsync(CourierRowViewModel row)
    {
        // Awaited before the try block, so the Release in finally runs only after a slot has
        // actually been acquired.
        await _photoGate.WaitAsync();
        try
        {
            var file = await Services.Api.DownloadDocumentAsync(row.Id, "photo");
            // A failed download is dropped silently; unlike the commands, it does not go through
            // Check.
            if (!file.IsSuccess) return;
            using var ms = new MemoryStream(file.Value!.Bytes);
            row.Photo = new Bitmap(ms);
        }
        catch (ArgumentException) { /* görsel çözümlenemedi — kart baş harfle kalır */ }
        finally { _photoGate.Release(); }
    }

    [RelayCommand]
    private async Task AddAsync()
    {
        // Only an explicit true result reloads the list; a false or null result leaves the list
        // unchanged.
        var ok = await Services.Dialogs.ShowAsync<bool?>(new CourierFormDialogViewModel(Services));
        if (ok == true) await ActivateAsync();
    }

    [RelayCommand]
    private async Task EditAsync(CourierRowViewModel? row)
    {
        if (row is null) return;
        // The form is filled from a fresh detail fetch, not from the row's list data; if Check
        // rejects the result, no dialog opens.
        var detail = await Services.Api.GetCourierDetailAsync(row.Id);
        if (!Check(detail)) return;
        var dialog = new CourierFormDialogViewModel(Services, detail.Value);
        var ok = await Services.Dialogs.ShowAsync<bool?>(dialog);
        if (ok == true) await ActivateAsync();
    }

    [RelayCommand]
    private async Task ToggleActiveAsync(CourierRowViewModel? row)
    {
        if (row is null) return;
        // Captured before the dialog opens. For an Active courier this is true, and the API is
        // asked for the opposite state through !deactivate.
        var deactivate = row.IsActive;
        var confirm = await Services.Dialogs.ConfirmAsync(
            deactivate ? "Kurye pasife alınsın mı?" : "Kurye aktifleştirilsin mi?",
            deactivate
                ? $"{row.Name} uygulamaya giriş yapamaz ve sipariş alamaz. Aktif paketi varsa işlem reddedilir; kayıt ve geçmiş siparişler korunur."
                : $"{row.Name} yeniden giriş yapabilir ve sipariş alabilir.",
            deactivate ? "Evet, pasife al" : "Evet, aktifleştir", "Vazgeç", destructive: deactivate);
        if (!confirm) return;

        var outcome = await Services.Api.SetCourierActiveAsync(row.Id, !deactivate);
        if (!Check(outcome)) return;
        // Uses the server's message when there is one, otherwise the local text that matches the
        // direction of the change.
        Services.Toasts.Success("Başarılı", outcome.Message ?? (deactivate ? "Kurye pasife alındı." : "Kurye aktifleştirildi."));
        Services.Events.RaiseCouriersChanged();
        await ActivateAsync();
    }

    [RelayCommand]
    private async Task DeleteAsync(CourierRowViewModel? row)
    {
        if (row is null) return;
        var confirm = await Services.Dialogs.ConfirmAsync(
            "Kurye silinsin mi?", $"{row.Name} silinecek. Aktif paketi varsa işlem reddedilir.",
            "Evet, sil", "Vazgeç", destructive: true);
        if (!confirm) return;

        var outcome = await Services.Api.DeleteCourierAsync(row.Id);
        if (!Check(outcome)) return;
        Services.Toasts.Success("Başarılı", outcome.Message ?? "Kurye silindi.");
        Services.Events.RaiseCouriersChanged();
        await ActivateAsync();
    }

    /// <summary>
    /// The temp file name joins the courier name and the document type, for example
    /// "{name}-license-front". A null path from OpenTemp is reported as an error toast.
    /// </summary>
    private async Task OpenDocumentAsync((CourierRowViewModel row, string docType) target)
    {
        var outcome = await Services.Api.DownloadDocumentAsync(target.row.Id, target.docType);
        if (!Check(outcome)) return;
        var path = Services.Files.OpenTemp(outcome.Value!, $"{target.row.Name}-{target.docType}");
        if (path is null) Services.Toasts.Error("Belge açılamadı", "Dosya varsayılan uygulamayla açılamadı.");
    }

    /// <summary>
    /// A null row returns a completed task without calling the API.
    /// </summary>
    [RelayCommand] private Task OpenLicenseFrontAsync(CourierRowViewModel? row) => row is null ? Task.CompletedTask : OpenDocumentAsync((row, "license-front"));
    [RelayCommand] private Task OpenLicenseBackAsync(CourierRowViewModel? row) => row is null ? Task.CompletedTask : OpenDocumentAsync((row, "license-back"));
    [RelayCommand] private Task OpenCriminalRecordAsync(CourierRowViewModel? row) => row is null ? Task.CompletedTask : OpenDocumentAsync((row, "criminal-record"));
}
