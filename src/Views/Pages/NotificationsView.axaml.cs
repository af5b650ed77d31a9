using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Pages;

public partial class NotificationsView : UserControl
{
    /// <summary>
    /// Loads the markup; compiled bindings expect a NotificationsViewModel as DataContext.
    /// </summary>
    public NotificationsView() => InitializeComponent();
}
