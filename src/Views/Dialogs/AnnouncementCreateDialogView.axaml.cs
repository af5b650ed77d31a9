/*
 * Code-behind for an Avalonia dialog control that, when the selected-recipients option is checked,
 * switches the bound view model off AllCouriers.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ObreNia.Desktop.ViewModels.Dialogs;

namespace ObreNia.Desktop.Views.Dialogs;

public partial class AnnouncementCreateDialogView : UserControl
{
    public AnnouncementCreateDialogView()
    {
        InitializeComponent();
    }

    private void OnSelectedChecked(object? sender, RoutedEventArgs e)
    {
        // Does nothing when DataContext is null or some other view model type.
        if (DataContext is AnnouncementCreateDialogViewModel viewModel)
        {
            viewModel.AllCouriers = false;
        }
    }
}
