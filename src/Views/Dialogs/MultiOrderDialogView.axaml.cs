using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Dialogs;

public partial class MultiOrderDialogView : UserControl
{
    /// <summary>
    /// Loads MultiOrderDialogView.axaml; Summaries, Couriers, SelectedCourier and WarningText bind
    /// to the assigned DataContext.
    /// </summary>
    public MultiOrderDialogView() => InitializeComponent();
}
