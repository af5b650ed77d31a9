using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Dialogs;

public partial class BadWeatherDialogView : UserControl
{
    /// <summary>
    /// Only constructor; all dialog layout comes from the paired XAML file.
    /// </summary>
    public BadWeatherDialogView()
    {
        InitializeComponent();
    }
}
