#pragma warning disable CS0649 // Field is never assigned
#pragma warning disable CS0169 // Field is never used
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using ObreNia.Desktop.ViewModels.Pages;
namespace ObreNia.Desktop.Views.Pages;
public partial class HomeView : UserControl
{
    /// <summary>
    /// Avalonia user control whose layout comes from its markup file.
    /// </summary>
    public HomeView()
    {
        // Must run first so named controls exist before anything uses them.
        this.InitializeComponent();
        // The performance rows are code-built: one bar row per PerfItem in each list.
        StoreList.ItemTemplate = new FuncDataTemplate<PerfItem>((_, _) => HomeViewBuilders.BuildStoreRow());
        CourierList.ItemTemplate = new FuncDataTemplate<PerfItem>((_, _) => HomeViewBuilders.BuildCourierRow());
    }
}
