/*
 * Avalonia user control whose constructor builds its visual content by loading the paired XAML
 * markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using ObreNia.Desktop.ViewModels.Pages;

namespace ObreNia.Desktop.Views.Pages;

public partial class WalletView : UserControl
{
    public WalletView() => InitializeComponent();
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
