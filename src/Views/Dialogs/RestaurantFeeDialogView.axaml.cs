using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Dialogs;

public partial class RestaurantFeeDialogView : UserControl
{
    /// <summary>
    /// Loads the paired XAML; named controls exist only after this call.
    /// </summary>
    public RestaurantFeeDialogView() => InitializeComponent();
}
