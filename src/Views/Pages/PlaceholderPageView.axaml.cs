using Avalonia.Controls;
namespace ObreNia.Desktop.Views.Pages;

/// <summary>
/// Henüz işi yapılmayan sayfalar için ortak görünüm.
/// </summary>
public partial class PlaceholderPageView : UserControl
{
    /// <summary>
    /// Shared by unfinished sections; the title comes from the section's data via binding.
    /// </summary>
    public PlaceholderPageView()
    {
        // Loads the paired XAML layout; the Title binding resolves against DataContext.
        InitializeComponent();
    }
}
