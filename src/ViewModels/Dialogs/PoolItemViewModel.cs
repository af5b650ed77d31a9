/*
 * Holds one pool's row state: a name, a subtitle, whether the pool is open, and an Apply delegate
 * that takes a bool and returns an API outcome. The row never calls Apply itself. Its texts are
 * derived from IsOpen and refreshed through the generated change hook.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObreNia.Desktop.Models;

namespace ObreNia.Desktop.ViewModels.Dialogs;

public sealed partial class PoolItemViewModel : ViewModelBase
{
    public PoolItemViewModel(string name, string subtitle, bool isOpen, Func<bool, Task<ApiOutcome<bool>>> apply)
    {
        Name = name;
        Subtitle = subtitle;
        Apply = apply;
        // Setting the backing field directly avoids change notifications during construction.
        _isOpen = isOpen;
    }

    public string Name { get; }
    public string Subtitle { get; }

    public Func<bool, Task<ApiOutcome<bool>>> Apply { get; }

    public bool IsClosed => !IsOpen;
    public string StatusText => IsOpen ? "Havuz açık" : "Havuz kapalı";
    public string ActionText => IsOpen ? "Havuzu Kapat" : "Havuzu Aç";

    [ObservableProperty]
    private bool _isOpen;

    /// <summary>
    /// Without these notifications the bound derived texts would keep showing the old state after
    /// IsOpen changes.
    /// </summary>
    partial void OnIsOpenChanged(bool value)
    {
        OnPropertyChanged(nameof(IsClosed));
        OnPropertyChanged(nameof(StatusText));
        OnPropertyChanged(nameof(ActionText));
    }
}
