using CommunityToolkit.Mvvm.ComponentModel;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>
/// Çok seçimli liste için bir metin öğesi; <c>IsSelected</c> işaret durumunu tutar.
/// </summary>
public sealed partial class SelectableText : ViewModelBase
{
    /// <summary>
    /// Generated observable property, so toggling a checkbox updates bound views without extra
    /// code.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;

    public SelectableText(string text)
    {
        Text = text;
    }

    /// <summary>Listelenen metin.</summary>
    public string Text { get; }
}
