/*
 * Avalonia user control whose layout is defined in its paired XAML.
 */
using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Pages;

public partial class CouriersView : UserControl
{
    /// <summary>
    /// Builds the control from its XAML markup.
    /// </summary>
    public CouriersView() => InitializeComponent();
}
