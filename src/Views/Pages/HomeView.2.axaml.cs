using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Pages;

public partial class HomeView : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; all state and commands come from HomeViewModel bindings.
    /// </summary>
    public HomeView()
    {
        InitializeComponent();
    }
}
