using CommunityToolkit.Mvvm.ComponentModel;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>A courier in a multi-select list; <c>IsSelected</c> holds its check.</summary>
public sealed partial class SelectableCourier : ViewModelBase
{
    [ObservableProperty]
    private bool _isSelected;

    public SelectableCourier(Guid id, string displayName)
    {
        Id = id;
        DisplayName = displayName;
    }

    public Guid Id { get; }

    public string DisplayName { get; }
}
