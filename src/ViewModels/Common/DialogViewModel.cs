/*
 * Holds the shared state of a modal dialog: header text, up to three footer buttons with their
 * commands and danger styling, busy and error flags, and size hints. Derived Has* properties turn
 * the presence of text and commands into visibility flags. These flags are refreshed through
 * NotifyPropertyChangedFor or the partial change hooks. Close runs the Closer callback set by the
 * dialog host, then completes Completion so an awaiting caller receives the result.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ObreNia.Desktop.ViewModels.Common;

/// <summary>
/// Tüm modal diyaloğların taban modeli. Modern "header + body + footer" yapısının veri yüzeyi.
/// </summary>
public abstract partial class DialogViewModel : ViewModelBase
{
    [ObservableProperty] public partial string? Title { get; set; } = "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasSubtitle))]
    public partial string? Subtitle { get; set; }
    [ObservableProperty] public partial string? PrimaryText { get; set; } = "Tamam";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasSecondary))]
    public partial string? SecondaryText { get; set; } = "Vazgeç";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasTertiary))]
    public partial string? TertiaryText { get; set; }
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsNotBusy))]
    public partial bool IsBusy { get; set; }
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasError))]
    public partial string? Error { get; set; }
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasPrimary))]
    public partial ICommand? PrimaryCommand { get; set; }
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasTertiary))]
    public partial ICommand? TertiaryCommand { get; set; }
    [ObservableProperty] public partial bool PrimaryIsDanger { get; set; }
    [ObservableProperty]
    public partial bool TertiaryIsDanger { get; set; } = true;   // web varsayılanı: danger
    [ObservableProperty, NotifyPropertyChangedFor(nameof(SecondaryCommand))]
    public partial ICommand? SecondaryOverride { get; set; }
    /// <summary>
    /// With no SecondaryOverride set, this falls back to the generated CancelCommand, so the
    /// secondary button closes with a null result unless it is replaced.
    /// </summary>
    public ICommand SecondaryCommand => SecondaryOverride ?? CancelCommand;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasTitleBadge))]
    public partial string? TitleBadge { get; set; }
    public bool HasTitleBadge => !string.IsNullOrWhiteSpace(TitleBadge);
    public virtual double DialogWidth => 540;
    public virtual double BodyMaxHeight => 560;
    /// <summary>İçerik biçimli bir konsol ise genel ayraçlar (section-divider) devre dışı.</summary>
    public virtual bool ShowSeparators => false;
    [ObservableProperty] public partial IReadOnlyList<FooterSegment>? FooterSegments { get; set; }
    public bool HasError => !string.IsNullOrWhiteSpace(Error);
    public bool HasSubtitle => !string.IsNullOrWhiteSpace(Subtitle);
    public bool HasSecondary => !string.IsNullOrWhiteSpace(SecondaryText);
    /// <summary>
    /// A tertiary button needs both a non-blank caption and a command; either one alone keeps it
    /// hidden.
    /// </summary>
    public bool HasTertiary => !string.IsNullOrWhiteSpace(TertiaryText) && TertiaryCommand is not null;
    public bool HasTertiaryDanger => HasTertiary && TertiaryIsDanger;
    public bool HasTertiaryNeutral => HasTertiary && !TertiaryIsDanger;
    public bool HasPrimary => PrimaryCommand is not null;
    public bool IsNotBusy => !IsBusy;

    /// <summary>
    /// HasTertiaryDanger and HasTertiaryNeutral depend on these three properties, so each of their
    /// change hooks raises both notifications.
    /// </summary>
    partial void OnTertiaryTextChanged(string? value) => NotifyTertiary();
    partial void OnTertiaryCommandChanged(ICommand? value) => NotifyTertiary();
    partial void OnTertiaryIsDangerChanged(bool value) => NotifyTertiary();

    private void NotifyTertiary()
    {
        OnPropertyChanged(nameof(HasTertiaryDanger));
        OnPropertyChanged(nameof(HasTertiaryNeutral));
    }

    internal Action<DialogViewModel>? Closer { get; set; }

    /// <summary>
    /// Close uses TrySetResult, so only the first result is kept and later Close calls do not
    /// throw.
    /// </summary>
    internal TaskCompletionSource<object?> Completion { get; } = new();

    public void Close(object? result = null)
    {
        Closer?.Invoke(this);
        Completion.TrySetResult(result);
    }

    /// <summary>
    /// Cancel is virtual so subclasses can replace it; the base version closes with a null result.
    /// </summary>
    [RelayCommand]
    protected virtual void Cancel() => Close();
}
