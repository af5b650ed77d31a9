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
}
