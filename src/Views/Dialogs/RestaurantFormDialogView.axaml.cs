/*
 * Avalonia user control whose constructor only loads its AXAML-defined layout.
 */
using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Dialogs;

public partial class RestaurantFormDialogView : UserControl
{
    public RestaurantFormDialogView()
    {
        InitializeComponent();
    }
}
