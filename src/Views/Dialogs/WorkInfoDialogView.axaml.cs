/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Dialogs;

public partial class WorkInfoDialogView : UserControl
{
    public WorkInfoDialogView()
    {
        InitializeComponent(true);
    }
}
