using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Dialogs;

public partial class MessageDialogView : UserControl
{
    /// <summary>
    /// Loads the layout from MessageDialogView.axaml; the Text and HasText bindings resolve
    /// against the DataContext.
    /// </summary>
    public MessageDialogView() => InitializeComponent();
}
