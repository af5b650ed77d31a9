namespace ObreNia.Desktop.Views.Dialogs;

using Avalonia.Controls;

public partial class RestaurantExportDialogView : UserControl
{
    /// <summary>
    /// Leaving Selected null in the bound context means the report covers all stores.
    /// </summary>
    public RestaurantExportDialogView()
    {
        InitializeComponent();
    }
}
