/*
 * The home page loads seven independent API results in parallel and turns each one into summary
 * texts, the recent-orders table and two ranked performance lists. ActivateAsync starts the
 * tracking map on its own and then runs one load pass through LoadAsync. Each result is applied
 * only if it succeeded. The first failure message is returned, while the sections that loaded
 * still update. The page's lifecycle calls are passed on to the owned TrackingViewModel, and its
 * commands either open dialogs or navigate by route key through Services.NavigateTo.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.ViewModels.Dialogs;

namespace ObreNia.Desktop.ViewModels.Pages;

/// <summary>Ana Sayfa — Kurye Takip haritası, Hızlı Özet kartları ve
/// mağaza/kurye performans listeleri.</summary>
public sealed partial class HomeViewModel : PageViewModel
{
    public override string Title => "Anasayfa";
    public override string Description => "Kuryelerinizi, takibi ve kontörlerinizi tek merkezden yönetin";

    /// <summary>Kurye Takip bölümünün kendi haritası.</summary>
    public TrackingViewModel Tracking { get; }

    /// <summary>Hızlı Özet'in ham veriler kartı — listelenen son siparişleri
    /// (atanmış/atanmamış, bugünlük sınır yok) gösterir.</summary>
    public TableViewModel<OrderRowViewModel> Orders { get; }

    /// <summary>
    /// These are refilled in place by Replace, so bound views keep the same collection instance
    /// across reloads.
    /// </summary>
    public ObservableCollection<PerfItem> StorePerformance { get; } = new();
    public ObservableCollection<PerfItem> CourierPerformance { get; } = new();

    /// <summary>
    /// Card texts show the dash placeholder until their source first loads. A later failed load
    /// leaves the previous text unchanged.
    /// </summary>
    [ObservableProperty] private string _creditText = "—";
    [ObservableProperty] private string _deliveredText = "—";
    [ObservableProperty] private string _deliveredCaption = "";
    [ObservableProperty] private string _couriersText = "—";
    [ObservableProperty] private string _couriersCaption = "";
    [ObservableProperty] private string _ordersText = "—";
    [ObservableProperty] private string _ordersCaption = "";
    [ObservableProperty] private string _poolSummary = "";

    /// <summary>
    /// These are computed from Count and raise no change notification of their own, so the load
    /// pass raises them explicitly after refilling the lists.
    /// </summary>
    public bool NoStorePerformance => StorePerformance.Count == 0;
    public bool NoCourierPerformance => CourierPerformance.Count == 0;

    /// <summary>
    /// Both performance lists show at most this many rows after filtering and sorting.
    /// </summary>
    private const int StorePerformanceLimit = 5;
    private const int CourierPerformanceLimit = 5;

    public HomeViewModel(AppServices services)
        : base(services)
    {
        Tracking = new TrackingViewModel(services);
        // Table rows are matched against each row's SearchText.
        Orders = new TableViewModel<OrderRowViewModel>(r => r.SearchText, 10);
    }

    public override async Task ActivateAsync()
    {
        Tracking.ActivateAsync(); // fire-and-forget — kendi yenileme döngüsünü başlatır, await etme
        await LoadAsync(async () =>
        {
            var today = Clock.IstanbulToday;
            // All seven calls are started here before any await, so they run concurrently. The
            // courier performance window runs from today minus 29 days through today, which is 30
            // days inclusive, matching the 30 passed for restaurant metrics.
            var (balanceTask, couriersTask, trackingTask, reportTask, ordersTask, metricsTask, courierPerfTask) = (
                Services.Api.GetBalanceAsync(),
                Services.Api.ListCouriersAsync(),
                Services.Api.GetTrackingAsync(),
                Services.Api.GetCouriersAsync(today, today),
                Services.Api.ListOrdersAsync(null, null, 50),
                Services.Api.GetRestaurantMetricsAsync(30),
                Services.Api.GetCouriersAsync(today.AddDays(-29), today));
            // After WhenAll, reading each task's Result below does not block.
            await Task.WhenAll(balanceTask, couriersTask, trackingTask, reportTask, ordersTask, metricsTask, courierPerfTask);

            // Each failed section assigns with ??=, so only the first error in section order is
            // kept: balance, report, couriers, orders, metrics, then courier performance.
            string? error = null;

            if (balanceTask.Result.IsSuccess)
                CreditText = Format.Decimal2(balanceTask.Result.Value.CreditCount);
            else
                error ??= balanceTask.Result.Error;

            // Ana'daki "Teslimat" kutusu, Raporlar > Kurye kayıtları'nın bugünkü
            // günlük görünümünü özetler.
            if (reportTask.Result.IsSuccess)
            {
                var courierRecords = reportTask.Result.Value;
                var totalDeliveries = courierRecords.Sum(c => c.DeliveredCount);
                DeliveredText = totalDeliveries.ToString();
                DeliveredCaption = Format.Money(courierRecords.Sum(c => c.GrossEarning)) + " kurye kazancı";
            }
            else
                error ??= reportTask.Result.Error;

            if (couriersTask.Result.IsSuccess)
            {
                // A failed tracking call does not report an error. It only yields zero busy and
                // zero on-map counts in the caption.
                var locations = trackingTask.Result.IsSuccess ? trackingTask.Result.Value : Array.Empty<CourierLocation>();
                CouriersText = couriersTask.Result.Value.Count.ToString();
                CouriersCaption = $"{locations.Count(l => l.IsBusy)} görevde · {locations.Count} haritada";
            }
            else
                error ??= couriersTask.Result.Error;

            // Bugünkü sipariş sayısı İstanbul saatine göre süzülür; tablo ve
            // havuz özeti listelenen kayıtların tümünden türer.
            if (ordersTask.Result.IsSuccess)
            {
                // Each order's UTC creation time is converted to Istanbul time before its date is
                // compared, so orders near midnight count on the local day.
                var ordersToday = ordersTask.Result.Value
                    .Where(o => DateOnly.FromDateTime(Clock.ToIstanbul(o.CreatedAtUtc).DateTime) == today)
                    .ToList();
                OrdersText = ordersToday.Count.ToString();
                OrdersCaption = $"Listelenen son {ordersTask.Result.Value.Count} kayıttan";

                // All listed orders go into the table, sorted first by OrderStatusRank and then
                // newest first within each rank.
                Orders.SetItems(OrderRowViewModel.CreateRows(ordersTask.Result.Value.OrderBy(OrderStatusRank).ThenByDescending(o => o.CreatedAtUtc), null));

                // Havuz özeti tarih filtresi uygulanmadan, teslim edilmemiş ve
                // iptal olmamış siparişlerden hesaplanır.
                var openOrders = ordersTask.Result.Value
                    .Where(o => o.Status is not (6 or 7))
                    .ToList();
                var unassigned = openOrders.Where(o => !o.AssignedCourierId.HasValue).ToList();
                // For example, with 50 listed, 40 open and 15 of those without a courier, this
                // gives 15 unassigned, 25 assigned and 10 completed or cancelled.
                PoolSummary = $"{unassigned.Count} atanmamış · {openOrders.Count - unassigned.Count} atanmış · {ordersTask.Result.Value.Count - openOrders.Count} tamamlanan/iptal";
            }
            else
                error ??= ordersTask.Result.Error;

            if (metricsTask.Result.IsSuccess)
            {
                var metrics = metricsTask.Result.Value;
                // The two top lists are merged, and duplicates by RestaurantId keep their first
                // occurrence, which is the entry from TopByOrderCount. Entries with neither orders
                // nor earnings are dropped.
                var topStores = metrics.TopByOrderCount.Concat(metrics.TopByEarning)
                    .GroupBy(m => m.RestaurantId).Select(g => g.First())
                    .OrderByDescending(m => m.OrderCount).ThenByDescending(m => m.Earning)
                    .Where(m => m.OrderCount > 0 || m.Earning > 0)
                    .Take(StorePerformanceLimit)
                    .ToList();
                // The divisor is never below 1, so bar ratios stay between 0 and 1. With counts 8
                // and 4, the ratios are 1.0 and 0.5. If every store has zero orders but some
                // earnings, the ratios are all 0.
                var maxOrders = Math.Max(1, topStores.Count == 0 ? 1 : topStores.Max(m => m.OrderCount));
                Replace(StorePerformance, topStores.Select(m => new PerfItem(
                    m.RestaurantName, $"{m.OrderCount} sipariş", Format.Money(m.Earning),
                    (double)m.OrderCount / maxOrders)));
            }
            else
                error ??= metricsTask.Result.Error;

            if (courierPerfTask.Result.IsSuccess)
            {
                var topCouriers = courierPerfTask.Result.Value
                    .Where(c => c.DeliveredCount > 0)
                    .OrderByDescending(c => c.DeliveredCount).ThenByDescending(c => c.GrossEarning)
                    .Take(CourierPerformanceLimit)
                    .ToList();
                // Couriers with no deliveries are already filtered out, so the maximum is at least
                // 1 whenever the list is non-empty. Math.Max covers the empty case.
                var maxDelivered = Math.Max(1, topCouriers.Count == 0 ? 1 : topCouriers.Max(c => c.DeliveredCount));
                Replace(CourierPerformance, topCouriers.Select(c => new PerfItem(
                    c.CourierName, $"{c.DeliveredCount} teslimat", Format.Money(c.GrossEarning),
                    (double)c.DeliveredCount / maxDelivered)));
            }
            else
                error ??= courierPerfTask.Result.Error;

            OnPropertyChanged(nameof(NoStorePerformance));
            OnPropertyChanged(nameof(NoCourierPerformance));

            return error;
        });
    }

    private static void Replace(ObservableCollection<PerfItem> target, IEnumerable<PerfItem> items)
    {
        // Clearing and re-adding keeps bindings attached to the same instance, and each step
        // raises its own change notification.
        target.Clear();
        foreach (var item in items)
            target.Add(item);
    }

    /// <summary>
    /// Stops the map's own refresh started in ActivateAsync.
    /// </summary>
    public override void Deactivate() => Tracking.Deactivate();

    public override void Dispose() => Tracking.Dispose();

    /// <summary>
    /// A null row does nothing. Otherwise the order detail dialog is built from the clicked row.
    /// </summary>
    [RelayCommand] private Task ShowOrderAsync(OrderRowViewModel? row) => row == null ? Task.CompletedTask : Services.Dialogs.ShowAsync(new OrderDetailDialogViewModel(row));

    // Hızlı Özet kartlarının / Havuz butonunun tıklanınca gittiği ekranlar —
    // NavigateTo yolu üzerinden.
    [RelayCommand] private void OpenOrders() => Services.NavigateTo?.Invoke("orders");

    [RelayCommand] private void OpenWallet() => Services.NavigateTo?.Invoke("wallet");

    /// <summary>
    /// The pool opens as a dialog with the shared services instead of navigating.
    /// </summary>
    [RelayCommand] private Task OpenPoolAsync() => Services.Dialogs.ShowAsync(new PoolDialogViewModel(Services));

    [RelayCommand] private void OpenReports() => Services.NavigateTo?.Invoke("report-earnings");

    [RelayCommand] private void OpenCouriers() => Services.NavigateTo?.Invoke("couriers");

    /// <summary>Orders still waiting for a courier come first, then those on the way, then delivered, then cancelled.</summary>
    private static int OrderStatusRank(OrderListItemDto o) => o.Status switch
    {
        1 or 2 or 3 => 0,
        4 or 8 or 5 => 1,
        6 => 2,
        _ => 3,
    };
}
