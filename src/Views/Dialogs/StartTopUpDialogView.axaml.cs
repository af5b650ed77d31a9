/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
namespace ObreNia.Desktop.Views.Dialogs;

using Avalonia.Controls;

public partial class StartTopUpDialogView : UserControl
{
    public StartTopUpDialogView()
    {
        // Builds the control tree from markup; named children exist only afterward.
        InitializeComponent();
    }
}
