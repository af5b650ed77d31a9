/*
 * Checks, on a demo shell, that the notifications nav item starts with a badge of two. Opening the
 * page lists the two demo notifications in order and clears the badge, and its orders command
 * switches the shell to the orders page.
 */
using Avalonia.Headless.XUnit;
using ObreNia.Desktop.ViewModels.Pages;

namespace ObreNia.Desktop.Tests;

public class NotificationsTests
{
    [AvaloniaFact]
    public async Task The_page_lists_the_demo_notifications_clears_the_badge_and_goes_to_orders()
    {
        using var shell = Demo.Shell();
        var badge = shell.NavGroups.SelectMany(g => g.Items).Single(i => i.Key == "notifications");
        Assert.Equal(2, badge.Badge);

        shell.NavigateCommand.Execute("notifications");
        var page = Assert.IsType<NotificationsViewModel>(shell.CurrentPage);
        await page.ActivateAsync();
        Assert.Equal(["Kaza bildirimi", "Geciken sipariş"], page.Table.Rows.Select(r => r.Title));
        Assert.False(badge.HasBadge);

        page.GoToOrdersCommand.Execute(null);
        Assert.IsType<OrdersViewModel>(shell.CurrentPage);
    }
}
