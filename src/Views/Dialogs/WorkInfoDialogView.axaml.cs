using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ObreNia.Desktop.Views.Dialogs;

/// <summary>
/// Code-behind for the attendance dialog; layout lives in the paired XAML.
/// </summary>
public class WorkInfoDialogView : UserControl
{
    public WorkInfoDialogView()
    {
        InitializeComponent(true);
    }

    /// <summary>
    /// Passing false skips loading XAML, leaving the control without content.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
