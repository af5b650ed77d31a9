/*
 * Avalonia control whose constructor builds its user interface from its paired markup.
 */
#pragma warning disable CS1591

namespace ObreNia.Desktop.Views.Dialogs;

public partial class PoolDialogView : global::Avalonia.Controls.UserControl
{
    public PoolDialogView()
    {
        InitializeComponent(true);
    }
}
