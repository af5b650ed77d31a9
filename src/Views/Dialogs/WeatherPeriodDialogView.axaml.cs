using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Dialogs;

/// <summary>
/// Read-only list of a bad-weather period's couriers; layout lives in the paired XAML.
/// </summary>
public partial class WeatherPeriodDialogView : UserControl
{
    public WeatherPeriodDialogView()
    {
        InitializeComponent();
    }
}
