/*
 * Runs the orders page against the demo API under the headless Avalonia runner. It checks the
 * period filters and the queries they send, the new, assigned, delivered and overdue lists, and
 * each row action and bulk action through its dialog. Each test gets its own AppServices, because
 * xUnit creates a new instance per test. Page builds and activates the page and widens the period.
 * Commands that open a dialog are started without awaiting, the dialog is answered through
 * Dialogs.Current, and Finish then checks that it closed and awaits the command.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.Services.Updates;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.ViewModels.Dialogs;
using ObreNia.Desktop.ViewModels.Pages;

namespace ObreNia.Desktop.Tests;

public class OrdersTests
{
    private readonly AppServices _services = Demo.Services();

    private async Task<OrdersViewModel> Page()
    {
        var page = (OrdersViewModel)PageFactory.Create("orders", _services);
        await page.ActivateAsync();
        // The demo's orders are from the last hours; seven days keeps them all just after midnight too.
        await page.SetPeriodCommand.ExecuteAsync("7d");
        return page;
    }

    /// <summary>
    /// Joins the full contents of the three lists, so an order is found in whichever list an action
    /// moved it to.
    /// </summary>
    private static IEnumerable<OrderRowViewModel> All(OrdersViewModel page) =>
        page.NewOrders.All.Concat(page.Assigned.All).Concat(page.Delivered.All);

    /// <summary>
    /// Single fails if the order is in none of the lists or in more than one.
    /// </summary>
    private static OrderRowViewModel Row(OrdersViewModel page, Guid id) => All(page).Single(r => r.Id == id);

    /// <summary>Lets the command finish once its dialog closed; a dialog left open fails the test, not hangs it.</summary>
    private async Task Finish(Task run)
    {
        // Runs the UI-thread work queued by the dialog's close before checking that no dialog is
        // left.
        Dispatcher.UIThread.RunJobs();
        Assert.Null(_services.Dialogs.Current);
        await run;
    }

    private T Dialog<T>() => Assert.IsType<T>(_services.Dialogs.Current);

    /// <summary>
    /// Takes the first option whose label starts with the given first name.
    /// </summary>
    private static CourierOption Courier(IEnumerable<CourierOption> couriers, string name) =>
        couriers.First(c => c.Label.StartsWith(name));

    [AvaloniaFact]
    public async Task Period_filter_asks_for_its_range_and_a_custom_range_with_one_date_uses_it_twice()
    {
        // Every path answers with an empty JSON array. The test checks only the queries the page
        // sends.
        var server = new RecordingServer(_ => "[]");
        var services = new AppServices
        {
            Api = new HttpPanelApi(new ApiClient(new Uri("http://localhost:5156/"), "key", new AuthTokenStore(), server)),
            Session = Demo.Session,
        };
        var page = (OrdersViewModel)PageFactory.Create("orders", services);
        // The expected ranges are built from the same Istanbul day the page uses.
        var today = Clock.IstanbulToday;
        // The expected query for an inclusive day range, with the 200-row limit.
        string Range(DateOnly from, DateOnly to) => $"?limit=200&from={from:yyyy-MM-dd}&to={to:yyyy-MM-dd}";

        await page.ActivateAsync();
        await page.SetPeriodCommand.ExecuteAsync("7d");
        await page.SetPeriodCommand.ExecuteAsync("30d");
        await page.SetPeriodCommand.ExecuteAsync("custom");
        Assert.True(page.IsCustom);
        // Only FromDate is set, so applying the custom range uses that one day as both ends.
        page.FromDate = new DateTime(2025, 3, 5);
        await page.ApplyCustomCommand.ExecuteAsync(null);
        await page.ClearFilterCommand.ExecuteAsync(null);

        // Five order requests in this order. Activation asks for today. 7d asks for six days back
        // to today, seven days inclusive, and 30d for 29 days back. Custom sends the one date
        // twice, and clearing the filter goes back to today. Choosing custom by itself sends no
        // request.
        Assert.Equal([Range(today, today), Range(today.AddDays(-6), today), Range(today.AddDays(-29), today),
            Range(new(2025, 3, 5), new(2025, 3, 5)), Range(today, today)],
            server.Seen.Select(s => s.Request.RequestUri!).Where(u => u.AbsolutePath.EndsWith("/orders")).Select(u => u.Query));
        // Clearing the filter returns the page to today and empties FromDate.
        Assert.True(page.IsToday);
        Assert.Null(page.FromDate);
        page.Dispose();
    }

    [AvaloniaFact]
    public async Task Page_fills_the_new_assigned_delivered_and_overdue_lists_with_search()
    {
        var page = await Page();

        // The demo's 14 orders are spread over the new, assigned and delivered lists.
        Assert.Equal(14, All(page).Count());
        Assert.All(page.Assigned.All, r => Assert.True(r.HasCourier));
        // Every delivered row has status 6.
        Assert.All(page.Delivered.All, r => Assert.Equal(6, r.Order.Status));
        // Five orders are overdue. The three with a courier show three different phones, and the
        // two without a courier show the no-phone text.
        Assert.Equal(5, page.Overdue.Count);
        Assert.True(page.HasOverdue);
        // Each courier's own phone, none without a courier.
        Assert.Equal(3, page.Overdue.Where(r => r.HasCourier).Select(r => r.CourierPhone).Distinct().Count());
        Assert.All(page.Overdue.Where(r => r.NoCourier), r => Assert.Equal("Telefon kayıtlı değil", r.CourierPhone));
        // Each list has its own search. A tracking number narrows the delivered list to one row.
        page.Delivered.Search = "TT-48213";
        Assert.Single(page.Delivered.Rows);
        page.Dispose();
    }

    [AvaloniaFact]
    public async Task Detail_opens_the_order_detail_dialog()
    {
        var page = await Page();
        var row = page.Delivered.Rows[0];

        // The detail dialog holds the very row it was opened from.
        var shown = row.DetailCommand.ExecuteAsync(null);
        Assert.Same(row, Dialog<OrderDetailDialogViewModel>().Row);
        Dialog<OrderDetailDialogViewModel>().CancelCommand.Execute(null);
        await Finish(shown);
        page.Dispose();
    }

    [AvaloniaFact]
    public async Task Assign_asks_for_a_courier_then_moves_the_order_to_the_assigned_list()
    {
        var page = await Page();
        var id = page.NewOrders.All.First(r => r.CanAssign).Id;

        var run = Row(page, id).AssignCommand.ExecuteAsync(null);
        var dialog = Dialog<AssignCourierDialogViewModel>();
        // With no courier chosen, the confirm shows the choose-courier error and the dialog stays
        // open.
        dialog.PrimaryCommand!.Execute(null);
        Assert.Equal("Kurye seçin.", dialog.Error);
        dialog.SelectedCourier = Courier(dialog.Couriers, "Ayşe");
        dialog.PrimaryCommand.Execute(null);
        await Finish(run);

        // The order has moved to the assigned list with the chosen courier's name.
        Assert.Equal("Ayşe Demir", page.Assigned.All.Single(r => r.Id == id).Order.CourierName);
        page.Dispose();
    }

    [AvaloniaFact]
    public async Task Mark_prepared_arrived_and_picked_up_move_the_order_on()
    {
        var page = await Page();
        var prepared = page.NewOrders.All.First(r => r.CanMarkPrepared).Id;
        // These are two different orders: a new one that can be marked prepared, and an assigned
        // one whose courier can arrive.
        var arrives = page.Assigned.All.First(r => r.CanArrive).Id;

        await Row(page, prepared).MarkPreparedCommand.ExecuteAsync(null);
        await Row(page, arrives).ArrivedCommand.ExecuteAsync(null);
        // Marking arrival makes pick-up possible, and pick-up in turn makes delivery possible.
        Assert.True(Row(page, arrives).CanPickUp);
        await Row(page, arrives).PickedUpCommand.ExecuteAsync(null);

        Assert.True(Row(page, prepared).Order.RestaurantPrepared);
        Assert.True(Row(page, arrives).CanDeliver);
        page.Dispose();
    }

    [AvaloniaFact]
    public async Task Delivered_asks_first_and_moves_the_order_to_the_delivered_list()
    {
        var page = await Page();
        var id = page.Assigned.All.First(r => r.CanDeliver).Id;

        var run = Row(page, id).DeliveredCommand.ExecuteAsync(null);
        // Delivery asks for confirmation before it moves the order.
        Dialog<ConfirmDialogViewModel>().PrimaryCommand!.Execute(null);
        await Finish(run);

        Assert.Contains(page.Delivered.All, r => r.Id == id);
        page.Dispose();
    }

    [AvaloniaFact]
    public async Task Cancel_needs_a_reason_then_drops_the_order_from_the_lists()
    {
        var page = await Page();
        var id = page.NewOrders.All.First(r => r.CanCancel).Id;

        var run = Row(page, id).CancelCommand.ExecuteAsync(null);
        var dialog = Dialog<CancelOrderDialogViewModel>();
        // Without a reason, the confirm shows the reason error and the dialog stays open.
        dialog.PrimaryCommand!.Execute(null);
        Assert.Equal("İptal nedeni seçin.", dialog.Error);
        dialog.SelectedReason = dialog.Reasons[0];
        dialog.PrimaryCommand.Execute(null);
        await Finish(run);

        // A cancelled order appears in none of the three lists.
        Assert.DoesNotContain(All(page), r => r.Id == id);
        page.Dispose();
    }

    [AvaloniaFact]
    public async Task Dissolve_group_asks_first_and_unbinds_the_group()
    {
        var page = await Page();
        var row = page.NewOrders.All.First(r => r.ShowDissolveGroup);

        var run = row.DissolveGroupCommand.ExecuteAsync(null);
        Dialog<ConfirmDialogViewModel>().PrimaryCommand!.Execute(null);
        await Finish(run);

        // After the confirm, no row in any list shows a group badge.
        Assert.DoesNotContain(All(page), r => r.HasGroupBadge);
        page.Dispose();
    }

    [AvaloniaFact]
    public async Task Bulk_assign_gives_the_selected_new_orders_one_courier()
    {
        var page = await Page();
        var selected = page.NewOrders.All.Where(r => r.CanAssign).Take(2).ToList();
        selected.ForEach(r => r.IsSelected = true);
        // The bulk button text counts the selected rows, two here.
        Assert.Equal("Seçilenlere Kurye Ata (2)", page.BulkNewText);

        var run = page.BulkAssignNewCommand.ExecuteAsync(null);
        var dialog = Dialog<AssignCourierDialogViewModel>();
        // IsMany shows that the dialog is assigning more than one order.
        Assert.True(dialog.IsMany);
        dialog.SelectedCourier = Courier(dialog.Couriers, "Burak");
        dialog.PrimaryCommand!.Execute(null);
        await Finish(run);

        Assert.All(selected, s => Assert.Equal("Burak Çelik", Row(page, s.Id).Order.CourierName));
        page.Dispose();
    }

    [AvaloniaFact]
    public async Task Multi_order_with_a_courier_assigns_the_selection()
    {
        var page = await Page();
        var selected = page.NewOrders.All.Where(r => r.CanAssign).Take(2).ToList();
        selected.ForEach(r => r.IsSelected = true);

        var run = page.BulkMultiOrderCommand.ExecuteAsync(null);
        var dialog = Dialog<MultiOrderDialogViewModel>();
        dialog.SelectedCourier = Courier(dialog.Couriers, "Mert");
        // With a courier chosen, the primary action assigns every selected order to that courier.
        dialog.PrimaryCommand!.Execute(null);
        await Finish(run);

        Assert.All(selected, s => Assert.Equal("Mert Yıldız", Row(page, s.Id).Order.CourierName));
        page.Dispose();
    }

    [AvaloniaFact]
    public async Task Multi_order_without_a_courier_groups_the_selection()
    {
        var page = await Page();
        // A single order and one of the demo's grouped pair end up in one new group.
        var picked = new[] { false, true }.Select(grouped => page.NewOrders.All.First(r => r.CanAssign && (r.Order.OrderGroupId is not null) == grouped)).ToList();
        picked.ForEach(r => r.IsSelected = true);

        var run = page.BulkMultiOrderCommand.ExecuteAsync(null);
        // The tertiary action groups the selection without assigning a courier.
        Dialog<MultiOrderDialogViewModel>().TertiaryCommand!.Execute(null);
        await Finish(run);

        Assert.Equal("Siparişler çoklu sipariş olarak birleştirildi.", _services.Toasts.Items.Last().Message);
        var groups = picked.Select(r => Row(page, r.Id)).Select(r => (r.Order.OrderGroupId, r.HasGroupBadge)).Distinct();
        // Both rows share one non-null group id and both show the badge, so Distinct leaves a
        // single (id, true) pair.
        Assert.True(Assert.Single(groups) is ({ }, true));
        page.Dispose();
    }

    [AvaloniaFact]
    public async Task Multi_order_of_one_order_says_two_are_needed()
    {
        var page = await Page();
        page.NewOrders.All.First(r => r.CanAssign).IsSelected = true;
        // One selected order does not count as a multi-selection.
        Assert.False(page.HasMultiSelection);

        // The command only shows a toast and opens no dialog, so it can be awaited directly.
        await page.BulkMultiOrderCommand.ExecuteAsync(null);

        Assert.Null(_services.Dialogs.Current);
        Assert.Equal("Çoklu sipariş için en az 2 sipariş seçin.", _services.Toasts.Items.Last().Message);
        page.Dispose();
    }

    [AvaloniaFact]
    public async Task Bulk_assign_overdue_gives_the_selected_overdue_orders_one_courier()
    {
        var page = await Page();
        // The ids are kept first because, after the assignment, these rows no longer match
        // NoCourier.
        var ids = page.Overdue.Where(r => r.NoCourier).Select(r => r.Id).ToList();
        page.Overdue.Where(r => r.NoCourier).ToList().ForEach(r => r.IsSelected = true);

        var run = page.BulkAssignOverdueCommand.ExecuteAsync(null);
        var dialog = Dialog<AssignCourierDialogViewModel>();
        dialog.SelectedCourier = Courier(dialog.Couriers, "Selin");
        dialog.PrimaryCommand!.Execute(null);
        await Finish(run);

        Assert.All(ids, id => Assert.Equal("Selin Arslan", page.Overdue.Single(r => r.Id == id).CourierName));
        page.Dispose();
    }

    [AvaloniaFact]
    public async Task Select_all_overdue_then_mark_them_delivered_skips_those_without_a_courier()
    {
        var page = await Page();
        page.ToggleAllOverdueCommand.Execute(null);
        // One toggle selects all five overdue rows, as the count in the button text shows.
        Assert.Equal("Toplu İşlemler (5)", page.BulkOverdueText);

        var run = page.BulkDeliverOverdueCommand.ExecuteAsync(null);
        Dialog<ConfirmDialogViewModel>().PrimaryCommand!.Execute(null);
        await Finish(run);

        // Of the five selected, only the three with a courier are delivered. The two without a
        // courier stay overdue.
        Assert.Equal("3 sipariş teslim edildi olarak işaretlendi.", _services.Toasts.Items.Last().Message);
        Assert.All(page.Overdue, r => Assert.True(r.NoCourier));
        Assert.Equal(2, page.Overdue.Count);
        // Toggling again leaves nothing selected.
        page.ToggleAllOverdueCommand.Execute(null);
        Assert.False(page.HasOverdueSelection);
        page.Dispose();
    }

    [AvaloniaFact]
    public async Task Over_capacity_asks_to_allow_it_and_a_declined_confirm_changes_nothing()
    {
        var page = await Page();
        var id = page.NewOrders.All.First(r => r.CanAssign).Id;
        var run = Row(page, id).AssignCommand.ExecuteAsync(null);
        var dialog = Dialog<AssignCourierDialogViewModel>();
        // Choosing this courier goes over capacity, so the confirm first asks whether to allow it.
        dialog.SelectedCourier = Courier(dialog.Couriers, "Emre");

        dialog.PrimaryCommand!.Execute(null);
        Assert.Equal("Kapasite aşımı", Dialog<ConfirmDialogViewModel>().Title);
        Dialog<ConfirmDialogViewModel>().CancelCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();
        // Declining returns to the same assign dialog, still open and without an error.
        Assert.Same(dialog, _services.Dialogs.Current);
        Assert.Null(dialog.Error);
        // The API itself still shows no courier on the order, so the declined prompt changed
        // nothing.
        Assert.Null((await _services.Api.ListOrdersAsync(null, null, 200)).Value!.Single(o => o.OrderId == id).CourierName);

        dialog.PrimaryCommand.Execute(null);
        // Confirming again and accepting the capacity prompt completes the assignment.
        Dialog<ConfirmDialogViewModel>().PrimaryCommand!.Execute(null);
        await Finish(run);

        Assert.Equal("Emre Kaya", Row(page, id).Order.CourierName);
        page.Dispose();
    }
}
