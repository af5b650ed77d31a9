using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Dialogs;

public partial class MultiOrderDialogView : UserControl
{
    /// <summary>
    /// Loads MultiOrderDialogView.axaml; Orders, Couriers, SelectedCourier and HelpText bind
    /// to the assigned DataContext.
    /// </summary>
    public MultiOrderDialogView() => InitializeComponent();
}
