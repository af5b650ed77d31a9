using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Dialogs;

public partial class ConfirmDialogView : UserControl
{
    /// <summary>
    /// Bindings resolve at runtime; the DataContext must expose Message and HasMessage.
    /// </summary>
    public ConfirmDialogView() => InitializeComponent();
}
