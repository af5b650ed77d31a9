/*
 * Avalonia user control with no code-behind logic beyond construction.
 */
using Avalonia.Controls;
using ObreNia.Desktop.ViewModels.Pages;
using ObreNia.Desktop.Views.Common;

namespace ObreNia.Desktop.Views.Pages;

public partial class AnnouncementsView : UserControl
{
    /// <summary>
    /// InitializeComponent loads the paired markup and builds the control's visual tree.
    /// </summary>
    public AnnouncementsView() => InitializeComponent();
}
