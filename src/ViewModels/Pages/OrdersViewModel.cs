/*
 * Loads orders for the chosen date period and splits them into new, assigned and delivered tables,
 * with an overdue list beside them, all refreshed from the API in one reload. Activation
 * subscribes to order events and starts a five-second timer. Bursts of events are debounced into
 * one reload, and a reload that arrives while a dialog is open is deferred to a later timer tick.
 * Row actions and bulk commands go through dialogs or API calls and reload after success. Row
 * selections survive each reload by id and feed the bulk-button counts.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.ViewModels.Dialogs;

namespace ObreNia.Desktop.ViewModels.Pages;

/// <summary>Siparişler: Bekleyen (yeni + atanmış + 60 dk geciken) ve Teslim Edildi ayrı bölümler.</summary>
public sealed partial class OrdersViewModel : PageViewModel
{
    /// <summary>
    /// One shared set of callbacks is handed to every row, so a button on a row calls back into
    /// this view model.
    /// </summary>
    private readonly OrderActions _actions;
    /// <summary>
    /// Each tick refreshes row holds, and every twelfth tick polls the overdue list.
    /// </summary>
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(5) };
    /// <summary>
    /// Counts ticks for the whole life of the view model and is never reset; only its remainder
    /// modulo 12 matters.
    /// </summary>
    private int _ticks;
    /// <summary>
    /// Set when a debounced refresh fires while a dialog is open, and cleared by the next tick that
    /// finds no dialog.
    /// </summary>
    private bool _pendingRefresh;
    /// <summary>
    /// Replaced on every event, so only the last event in a 700 ms burst leads to a reload.
    /// </summary>
    private CancellationTokenSource? _debounce;
    /// <summary>
    /// Guards the event subscription, because ActivateAsync can run repeatedly and must not attach
    /// the handlers twice.
    /// </summary>
    private bool _subscribed;

    public OrdersViewModel(AppServices services) : base(services)
    {
        _actions = new OrderActions
        {
            Detail = row => services.Dialogs.ShowAsync(new OrderDetailDialogViewModel(row)),
            Assign = AssignAsync,
            MarkPrepared = MarkPreparedAsync,
            Arrived = row => AdvanceAsync(row, "arrived"),
            PickedUp = row => AdvanceAsync(row, "picked-up"),
            Cancel = CancelAsync,
            DissolveGroup = async row =>
            {
                // Reloads only when the dissolve helper reports true.
                if (await OrderGroupActions.DissolveAsync(Services, row))
                    await ReloadAsync();
            },
            Delivered = row => AdvanceAsync(row, "delivered",
                $"{row.Order.RestaurantName} mağazasının siparişi teslim edildi olarak işaretlensin mi?"),
        };

        // All three tables filter on the row's SearchText and show 10 rows per page.
        NewOrders = new TableViewModel<OrderRowViewModel>(r => r.SearchText, pageSize: 10);
        Assigned = new TableViewModel<OrderRowViewModel>(r => r.SearchText, pageSize: 10);
        Delivered = new TableViewModel<OrderRowViewModel>(r => r.SearchText, pageSize: 10);
        _timer.Tick += async (_, _) => await OnTickAsync();
    }

    public override string Title => "Siparişler";
    public override string Description => "Mağazalarınızdan gelen siparişleri izleyin, kurye atayın ve teslimatları yönetin";

    public ObservableCollection<OverdueRowViewModel> Overdue { get; } = new();
    public TableViewModel<OrderRowViewModel> NewOrders { get; }
    public TableViewModel<OrderRowViewModel> Assigned { get; }
    public TableViewModel<OrderRowViewModel> Delivered { get; }

    /// <summary>
    /// Expected values are "today", "7d", "30d" and "custom"; Range treats any other value as
    /// today.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsToday), nameof(Is7Days), nameof(Is30Days), nameof(IsCustom))]
    private string _period = "today";
    [ObservableProperty] private DateTime? _fromDate;
    [ObservableProperty] private DateTime? _toDate;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNewSelection), nameof(HasMultiSelection), nameof(BulkNewText))]
    private int _selectedNewCount;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasOverdueSelection), nameof(BulkOverdueText))]
    private int _selectedOverdueCount;

    public bool IsToday => Period == "today";
    public bool Is7Days => Period == "7d";
    public bool Is30Days => Period == "30d";
    public bool IsCustom => Period == "custom";
    public bool HasOverdue => Overdue.Count > 0;
    public bool HasNewSelection => SelectedNewCount > 0;
    public bool HasMultiSelection => SelectedNewCount >= 2;
    public bool HasOverdueSelection => SelectedOverdueCount > 0;
    public string BulkNewText => $"Seçilenlere Kurye Ata ({SelectedNewCount})";
    public string BulkOverdueText => $"Toplu İşlemler ({SelectedOverdueCount})";
    public string OverdueSubtitle => "Oluşturulmasından itibaren 60 dakikayı aşan ve henüz teslim edilmemiş siparişler";

    [RelayCommand]
    private Task SetPeriodAsync(string period)
    {
        // Selecting "custom" only switches the mode; the reload waits for ApplyCustom once the
        // dates are chosen.
        Period = period;
        return period == "custom" ? Task.CompletedTask : ReloadAsync();
    }

    [RelayCommand]
    private Task ApplyCustomAsync()
    {
        Period = "custom";
        return ReloadAsync();
    }

    [RelayCommand]
    private Task ClearFilterAsync()
    {
        // The dates are cleared before Period changes, so the custom fields are already empty when
        // the period switches back to today.
        ToDate = null;
        FromDate = null;
        Period = "today";
        return ReloadAsync();
    }

    public override async Task ActivateAsync()
    {
        // Subscribes to OrderCreated and OrderUpdated only if not already subscribed, then starts
        // the timer and reloads.
        if (!_subscribed)
        {
            Services.Events.OrderCreated += OnOrderCreated;
            Services.Events.OrderUpdated += OnOrderUpdated;
            _subscribed = true;
        }
        _timer.Start();
        await ReloadAsync();
    }

    public override void Deactivate()
    {
        // Stops the timer first so no tick runs after leaving the page; repeated calls are
        // harmless thanks to the flag.
        _timer.Stop();
        if (_subscribed)
        {
            Services.Events.OrderCreated -= OnOrderCreated;
            Services.Events.OrderUpdated -= OnOrderUpdated;
            _subscribed = false;
        }
    }

    private void OnOrderCreated(string? restaurant, string? number) => ScheduleRefresh();
    private void OnOrderUpdated(Guid id) => ScheduleRefresh();

    private void ScheduleRefresh()
    {
        // Cancelling the previous token stops its delay, and OnlyOnRanToCompletion then skips that
        // continuation.
        _debounce?.Cancel();
        _debounce = new CancellationTokenSource();
        var ct = _debounce.Token;
        _ = Task.Delay(700, ct).ContinueWith(_ =>
        {
            // The continuation runs on the thread pool, so the dialog check and the reload are
            // posted to the UI thread.
            Dispatcher.UIThread.Post(() =>
            {
                // Reloading under an open dialog would replace the rows it was opened from, so the
                // refresh is recorded for OnTickAsync instead.
                if (Services.Dialogs.HasDialog) { _pendingRefresh = true; return; }
                _ = ReloadAsync();
            });
        }, ct, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
    }

    private async Task OnTickAsync()
    {
        _ticks++;
        // Row holds refresh on every tick, even while a dialog is open.
        foreach (var row in NewOrders.All) row.RefreshHold();
        foreach (var row in Assigned.All) row.RefreshHold();

        if (Services.Dialogs.HasDialog) return;

        // A deferred reload also fetches the overdue list, so it replaces this tick's overdue
        // poll.
        if (_pendingRefresh)
        {
            _pendingRefresh = false;
            await ReloadAsync();
            return;
        }

        // 12 ticks × 5 s means the overdue list is polled about once a minute.
        if (_ticks % 12 == 0)
            await LoadOverdueAsync();
    }

    /// <summary>
    /// Gives an inclusive date range based on the Istanbul day. "7d" spans today minus 6 days
    /// through today, which is 7 days. In custom mode a missing bound copies the other one, so
    /// setting only FromDate gives that single day, and setting neither gives today.
    /// </summary>
    private (DateOnly From, DateOnly To) Range()
    {
        var today = Clock.IstanbulToday;
        return Period switch
        {
            "7d" => (today.AddDays(-6), today),
            "30d" => (today.AddDays(-29), today),
            "custom" => (FromDate is { } f ? DateOnly.FromDateTime(f) : ToDate is { } tt ? DateOnly.FromDateTime(tt) : today,
                         ToDate is { } t ? DateOnly.FromDateTime(t) : FromDate is { } ff ? DateOnly.FromDateTime(ff) : today),
            _ => (today, today),
        };
    }

    /// <summary>
    /// Returns an error string to LoadAsync, or null on success. Both requests run in parallel, and
    /// at most 200 orders are requested.
    /// </summary>
    private Task ReloadAsync() => LoadAsync(async () =>
    {
        var (from, to) = Range();
        var ordersTask = Services.Api.ListOrdersAsync(from, to, 200);
        var overdueTask = Services.Api.GetOverdueAsync();
        await Task.WhenAll(ordersTask, overdueTask);
        string? error = null;
        if (ordersTask.Result.IsSuccess)
        {
            // Ids of the currently selected new rows are saved before the rows are rebuilt.
            var selected = NewOrders.All.Where(x => x.IsSelected).Select(x => x.Id).ToHashSet();
            // Rows are ordered newest first, and each one passes through Track so selection
            // changes update the counts.
            var rows = OrderRowViewModel.CreateRows(
                ordersTask.Result.Value!.OrderByDescending(o => o.CreatedAtUtc), _actions)
                .Select(Track).ToList();
            // A selection is restored only if the order can still be assigned.
            foreach (var row in rows.Where(r => selected.Contains(r.Id) && r.CanAssign))
                row.IsSelected = true;
            // Rows without a courier go to new and rows with one go to assigned, in both cases
            // only while not terminal. The delivered table takes status 6 only, so a terminal row
            // with any other status appears in no table.
            NewOrders.SetItems(rows.Where(r => !r.HasCourier && !r.IsTerminal));
            Assigned.SetItems(rows.Where(r => r.HasCourier && !r.IsTerminal));
            Delivered.SetItems(rows.Where(r => r.Order.Status == 6));
            UpdateCounts();
        }
        else error = ordersTask.Result.Error;
        // The overdue result is applied even when the orders request failed; ApplyOverdue ignores
        // a failed result and keeps the old list.
        ApplyOverdue(overdueTask.Result);
        return error;
    });

    private async Task LoadOverdueAsync()
    {
        ApplyOverdue(await Services.Api.GetOverdueAsync());
    }

    private void ApplyOverdue(ApiOutcome<System.Collections.Generic.List<OverdueOrderDto>> result)
    {
        // On failure the current list and its selections stay as they are.
        if (!result.IsSuccess) return;
        var selected = Overdue.Where(x => x.IsSelected).Select(x => x.Id).ToHashSet();
        Overdue.Clear();
        foreach (var o in result.Value!)
        {
            var row = new OverdueRowViewModel(o, _actions) { IsSelected = selected.Contains(o.OrderId) };
            // Each new row recounts selections when its IsSelected changes.
            row.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(OverdueRowViewModel.IsSelected)) UpdateCounts(); };
            Overdue.Add(row);
        }
        OnPropertyChanged(nameof(HasOverdue));
        UpdateCounts();
    }

    private OrderRowViewModel Track(OrderRowViewModel row)
    {
        row.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(OrderRowViewModel.IsSelected)) UpdateCounts(); };
        return row;
    }

    private void UpdateCounts()
    {
        // Both counts are recomputed from scratch, which updates the dependent bulk-button texts
        // and flags.
        SelectedNewCount = NewOrders.All.Count(x => x.IsSelected);
        SelectedOverdueCount = Overdue.Count(x => x.IsSelected);
    }

    private async Task AssignAsync(OrderRowViewModel row)
    {
        var summary = new AssignSummary(row.Id,
            $"{row.Order.OrderNumber} — {row.Order.RestaurantName}", row.Order.DeliveryAddressText);
        // A single-order list is passed along with the current courier name.
        var saved = await Services.Dialogs.ShowAsync(new AssignCourierDialogViewModel(Services, [summary], row.Order.CourierName));
        if (saved == true) await ReloadAsync();
    }

    private async Task MarkPreparedAsync(OrderRowViewModel row)
    {
        var r = await Services.Api.MarkPreparedAsync(row.Id);
        // Check handles a failed result, and the method stops there without reloading.
        if (!Check(r)) return;
        Services.Toasts.Success("Başarılı", r.Message ?? "Sipariş hazırlandı olarak işaretlendi.");
        await ReloadAsync();
    }

    private async Task AdvanceAsync(OrderRowViewModel row, string step, string? confirm = null)
    {
        // Declining the confirmation returns before any API call is made.
        if (confirm != null && !await Services.Dialogs.ConfirmAsync("Emin misiniz?", confirm, "Evet, işaretle", "Vazgeç", false))
            return;
        var r = await Services.Api.AdvanceAsync(row.Id, step);
        if (!Check(r)) return;
        Services.Toasts.Success("Başarılı", r.Message ?? "Sipariş adımı güncellendi.");
        await ReloadAsync();
    }

    private async Task CancelAsync(OrderRowViewModel row)
    {
        var label = $"{row.Order.OrderNumber} — {row.Order.RestaurantName}";
        var cancelled = await Services.Dialogs.ShowAsync(new CancelOrderDialogViewModel(Services, row.Id, label));
        if (cancelled == true) await ReloadAsync();
    }

    // --- Toplu işlemler ---

    [RelayCommand]
    private async Task BulkAssignNewAsync()
    {
        // Selected rows that can no longer be assigned are silently left out.
        var selected = NewOrders.All.Where(x => x.IsSelected && x.CanAssign).ToList();
        if (selected.Count == 0) { Services.Toasts.Warning("Sipariş seçin", "Atanacak sipariş seçin."); return; }
        var targets = selected.Select(x => new AssignSummary(x.Id,
            $"{x.Order.OrderNumber} — {x.Order.RestaurantName}", x.Order.DeliveryAddressText)).ToList();
        var saved = await Services.Dialogs.ShowAsync(new AssignCourierDialogViewModel(Services, targets));
        if (saved == true) await ReloadAsync();
    }

    [RelayCommand]
    private async Task BulkMultiOrderAsync()
    {
        var selected = NewOrders.All.Where(x => x.IsSelected && x.CanAssign).ToList();
        // Grouping needs at least two assignable orders.
        if (selected.Count < 2) { Services.Toasts.Warning("Sipariş seçin", "Çoklu sipariş için en az 2 sipariş seçin."); return; }
        var targets = selected.Select(x => new AssignSummary(x.Id,
            $"{x.Order.OrderNumber} — {x.Order.RestaurantName}", x.Order.DeliveryAddressText)).ToList();
        var saved = await Services.Dialogs.ShowAsync(new MultiOrderDialogViewModel(Services, targets));
        if (saved == true) await ReloadAsync();
    }

    [RelayCommand]
    private async Task BulkAssignOverdueAsync()
    {
        var selected = Overdue.Where(x => x.IsSelected).ToList();
        if (selected.Count == 0) { Services.Toasts.Warning("Sipariş seçin", "Atanacak sipariş seçin."); return; }
        // Overdue rows are labelled with the restaurant name only, with no order number.
        var targets = selected.Select(x => new AssignSummary(x.Id,
            x.Order.RestaurantName, x.Order.DeliveryAddressText)).ToList();
        var saved = await Services.Dialogs.ShowAsync(new AssignCourierDialogViewModel(Services, targets));
        if (saved == true) await ReloadAsync();
    }

    [RelayCommand]
    private async Task BulkDeliverOverdueAsync()
    {
        var selected = Overdue.Where(x => x.IsSelected).ToList();
        if (selected.Count == 0) { Services.Toasts.Warning("Sipariş seçin", "Sipariş seçin."); return; }
        if (!await Services.Dialogs.ConfirmAsync("Emin misiniz?",
                "Seçilen siparişler teslim edildi olarak işaretlensin mi? Kuryesi olmayan siparişler atlanır.",
                "Evet, işaretle", "Vazgeç", false))
            return;
        // All selected ids are sent in one request.
        var r = await Services.Api.DeliverManyAsync(selected.Select(x => x.Id).ToList());
        if (!Check(r)) return;
        Services.Toasts.Success("Başarılı", r.Message ?? "Seçilen siparişler teslim edildi olarak işaretlendi.");
        await ReloadAsync();
    }

    [RelayCommand]
    private void ToggleAllOverdue()
    {
        // If every row is already selected, this clears them all; otherwise it selects them all.
        // An empty list leaves nothing to change.
        var allSelected = Overdue.Count > 0 && Overdue.All(x => x.IsSelected);
        foreach (var row in Overdue)
            row.IsSelected = !allSelected;
    }

    public override void Dispose()
    {
        // Cancelling the debounce token stops a scheduled reload from firing after disposal.
        Deactivate();
        _debounce?.Cancel();
    }
}
