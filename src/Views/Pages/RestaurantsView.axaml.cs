using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ObreNia.Desktop.Views.Pages;

public partial class RestaurantsView : UserControl
{
    /// <summary>
    /// Row buttons reach commands through this control's DataContext, so it must be
    /// RestaurantsViewModel.
    /// </summary>
    public RestaurantsView() => InitializeComponent();

    /// <summary>
    /// Closes the pool menu when one of its entries is chosen. Posted, so the entry's command runs
    /// first: hiding at once would detach the entry from its DataContext before Click reaches it.
    /// </summary>
    private void OnPoolMenuClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) =>
        Avalonia.Threading.Dispatcher.UIThread.Post(() => PoolMenuButton.Flyout?.Hide());
}
