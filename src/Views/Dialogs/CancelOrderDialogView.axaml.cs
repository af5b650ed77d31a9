/*
 * A user control whose only code loads its XAML markup when constructed.
 */
using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Dialogs;

public partial class CancelOrderDialogView : UserControl
{
    public CancelOrderDialogView() => InitializeComponent();
}
