/*
 * Code-behind for the courier report page's Avalonia markup.
 */
using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Pages;

public partial class CourierReportView : UserControl
{
    public CourierReportView()
    {
        // Loads the paired AXAML layout into this control.
        InitializeComponent();
    }
}
