using Avalonia.Controls;

namespace ObreNia.Desktop.Views;

public partial class ShellView : UserControl
{
    public ShellView()
    {
        // Loads the XAML layout; without it the shell renders empty.
        InitializeComponent();
    }
}
