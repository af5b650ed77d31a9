/*
 * Builds the layout and, once in a visual tree, hands the hosting top-level to the view model's
 * file service.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ObreNia.Desktop.ViewModels;

namespace ObreNia.Desktop.Views;

public partial class ShellView : UserControl
{
    public ShellView()
    {
        BuildLayout();
        AttachedToVisualTree += (_, _) =>
        {
            // Skips attaching unless the DataContext is a ShellViewModel and a top-level is found.
            if (DataContext is ShellViewModel vm && TopLevel.GetTopLevel(this) is { } top)
                vm.Services.Files.Attach(top);
        };
    }
}
