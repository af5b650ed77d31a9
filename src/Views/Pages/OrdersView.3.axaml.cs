using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ObreNia.Desktop.Views.Pages;

public partial class OrdersView : UserControl
{
    public OrdersView()
    {
        // Must run before touching any control declared in the markup.
        InitializeComponent();
    }
}
