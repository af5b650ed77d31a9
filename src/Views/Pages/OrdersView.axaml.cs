using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ObreNia.Desktop.Views.Pages;

public partial class OrdersView : UserControl
{
    /// <summary>
    /// Markup loading happens only here, when the page is created.
    /// </summary>
    public OrdersView()
    {
        // Must run first, or named controls from the markup stay null.
        InitializeComponent();
    }
}
