using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ObreNia.Desktop.Views.Pages;

public partial class OrdersView : UserControl
{
    /// <summary>
    /// The page has no markup: it is built in code here, when the page is created.
    /// </summary>
    public OrdersView()
    {
        Build(this);
    }
}
