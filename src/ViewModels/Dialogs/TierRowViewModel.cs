/*
 * Holds one fee tier as raw text: a distance limit in km and a fee. The owning row sets IsLast.
 * Remove hands the request back to the owner, which may refuse it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>Firma ücret panelinde bir fee-tier satırı: upperBound (km) + fee.</summary>
public sealed partial class TierRowViewModel : ViewModelBase
{
    private readonly Action<TierRowViewModel> _remove;

    public TierRowViewModel(Action<TierRowViewModel> remove)
    {
        _remove = remove;
        _upToText = "";
        _feeText = "";
    }

    [ObservableProperty]
    private string _upToText;

    [ObservableProperty]
    private string _feeText;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUpperBound))]
    private bool _isLast;

    public bool HasUpperBound => !IsLast;

    [RelayCommand]
    private void Remove() => _remove(this);
}
