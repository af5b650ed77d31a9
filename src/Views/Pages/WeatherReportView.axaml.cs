/*
 * Code-behind for an Avalonia user control defined by its markup.
 */
using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Pages;

public partial class WeatherReportView : UserControl
{
    /// <summary>
    /// InitializeComponent loads the paired markup before the control is used.
    /// </summary>
    public WeatherReportView(){ InitializeComponent(); }
}
