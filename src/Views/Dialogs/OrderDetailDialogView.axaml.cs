/*
 * Avalonia user control code-behind whose layout comes from its paired markup.
 */
using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Dialogs;

public partial class OrderDetailDialogView : UserControl
{
    public OrderDetailDialogView()
    {
        // Builds the controls declared in markup; they don't exist before this.
        InitializeComponent();
    }
}
