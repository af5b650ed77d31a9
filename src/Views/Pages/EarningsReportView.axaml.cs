/*
 * Avalonia user control whose constructor loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Pages;

public partial class EarningsReportView : UserControl
{
    public EarningsReportView()
    {
        // Builds the paired XAML content; without it nothing renders.
        InitializeComponent();
    }
}
