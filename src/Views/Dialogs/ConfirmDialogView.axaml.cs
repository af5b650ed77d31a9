using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Dialogs;

public partial class ConfirmDialogView : UserControl
{
    /// <summary>
    /// Bindings resolve at runtime; the DataContext must expose Text and HasText.
    /// </summary>
    public ConfirmDialogView() => InitializeComponent();
}
