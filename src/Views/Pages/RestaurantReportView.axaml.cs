/*
 * Avalonia user control whose constructor loads its paired XAML layout.
 */
using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Pages;

public partial class RestaurantReportView : UserControl
{
    public RestaurantReportView()
    {
        InitializeComponent();
    }
}
