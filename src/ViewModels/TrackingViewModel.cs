/*
 * Polls courier locations on a timer while the page is active and keeps one item per courier id
 * across polls. It then projects a filtered, sorted view of those items into Visible. Each refresh
 * updates or creates items from the response and drops couriers the response no longer contains.
 * It then recomputes the counters and reorders Visible in place with removes, moves and inserts
 * instead of rebuilding it. Search, filter and selection changes re-run the same projection
 * without a request. Events ask the map to redraw, focus on a courier or fit all of them, and the
 * first non-empty load requests a fit once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels;

public sealed partial class TrackingViewModel : PageViewModel
{
    private readonly ITrackingApi _api;
    private readonly DispatcherTimer _timer;
    /// <summary>
    /// The full courier population keyed by courier id, whatever the filter; items are reused
    /// across refreshes, so Visible and Selected keep the same instances.
    /// </summary>
    private readonly Dictionary<Guid, CourierItemViewModel> _byId = new();
    /// <summary>
    /// Cancelled only in Dispose; after that, RefreshAsync returns at once.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    /// <summary>
    /// Drops a timer tick or manual refresh that arrives while a request is still running, so
    /// responses are not applied twice in parallel.
    /// </summary>
    private bool _refreshing;
    /// <summary>
    /// Cleared by the first refresh that yields any courier, so the automatic fit happens only
    /// once.
    /// </summary>
    private bool _firstLoad = true;

    public ObservableCollection<CourierItemViewModel> Visible { get; } = new();

    [ObservableProperty] private string _search = "";
    [ObservableProperty] private CourierFilter _filter = CourierFilter.All;
    [ObservableProperty] private CourierItemViewModel? _selected;
    [ObservableProperty] private int _totalCount;
    [ObservableProperty] private int _busyCount;
    [ObservableProperty] private int _idleCount;
    [ObservableProperty] private int _offlineCount;
    [ObservableProperty] private string _updatedText = "Yükleniyor…";

    public TrackingViewModel(AppServices services) : base(services)
    {
        _api = services.Api;
        IsDemo = services.Api.IsDemo;

        // Polls every 3 seconds in demo mode and every 10 seconds otherwise.
        _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(services.Api.IsDemo ? 3 : 10) };
        _timer.Tick += async (_, _) => await RefreshAsync();
    }

    public override string Title => "Kurye Takip";
    public override string Description => "Kuryelerinizin canlı konumu ve aktif siparişleri";

    public bool IsDemo { get; }

    // ---- olaylar
    public event Action? Refreshed;             // haritanın yeniden çizilmesi için
    public event Action<CourierItemViewModel?>? FocusRequested; // haritada bu kuryeye uç
    public event Action? FitRequested;          // tümünü sığdır

    // ---- yaşam döngüsü
    public override Task ActivateAsync()
    {
        // Refreshing immediately after starting the timer shows data without waiting a full
        // interval.
        _timer.Start();
        return RefreshAsync();
    }

    public override void Deactivate() => _timer.Stop();

    /// <summary>
    /// The whole population, unaffected by search and filter.
    /// </summary>
    public IReadOnlyCollection<CourierItemViewModel> All => _byId.Values;

    // ============================================================
    // Komutlar
    // ============================================================

    public bool HasSelection => Selected is not null;
    /// <summary>
    /// False while loading, so the empty state does not flash before the first response arrives.
    /// </summary>
    public bool IsEmpty => Visible.Count == 0 && !IsLoading;

    public bool FilterAll => Filter == CourierFilter.All;
    public bool FilterBusy => Filter == CourierFilter.Busy;
    public bool FilterIdle => Filter == CourierFilter.Idle;
    public bool FilterOffline => Filter == CourierFilter.Offline;

    [RelayCommand]
    private void SetFilter(CourierFilter filter) => Filter = filter;

    [RelayCommand]
    private void ClearSelection() => Selected = null;

    [RelayCommand]
    private void FitAll() => FitRequested?.Invoke();

    /// <summary>
    /// Choosing the courier that is already selected clears the selection.
    /// </summary>
    [RelayCommand]
    private void Select(CourierItemViewModel? item) =>
        Selected = ReferenceEquals(Selected, item) ? null : item;

    [RelayCommand]
    private Task RefreshNowAsync() => RefreshAsync();

    // ============================================================
    // Veri
    // ============================================================

    private async Task RefreshAsync()
    {
        if (_refreshing || _cts.IsCancellationRequested) return;
        _refreshing = true;
        // The loading indicator appears only when nothing has been loaded yet; later polls update
        // silently.
        IsLoading = _byId.Count == 0;

        try
        {
            var outcome = await _api.GetTrackingAsync(_cts.Token);
            if (!outcome.IsSuccess)
            {
                // On failure the items and Visible are left as they were, so the last good data
                // stays on screen with the error.
                ErrorMessage = outcome.Error;
                return;
            }
            ErrorMessage = null;

            // Ids returned in this response; any id in _byId not collected here is removed below.
            var seen = new HashSet<Guid>();
            foreach (var loc in outcome.Value)
            {
                seen.Add(loc.CourierId);
                // Updating the existing instance keeps its bindings, its Visible position and its
                // selection.
                if (_byId.TryGetValue(loc.CourierId, out var existing))
                    existing.Apply(loc);
                else
                    _byId[loc.CourierId] = new CourierItemViewModel(loc);
            }

            // ToList takes a snapshot of the keys, because removing from a Dictionary while
            // enumerating it throws.
            foreach (var id in _byId.Keys.Where(x => !seen.Contains(x)).ToList())
            {
                // Deselecting a courier before it is removed also clears its IsSelected flag
                // through OnSelectedChanged.
                if (ReferenceEquals(Selected, _byId[id])) Selected = null;
                _byId.Remove(id);
            }

            UpdatedText = "Son güncelleme " + Clock.IstanbulNow.ToString("HH:mm:ss");

            ApplyFilter();

            if (_firstLoad && _byId.Count > 0)
            {
                _firstLoad = false;
                FitRequested?.Invoke();
            }
        }
        catch (OperationCanceledException) { }
        finally
        {
            // Reset in finally so that a failed or cancelled request does not block later
            // refreshes.
            _refreshing = false;
            IsLoading = false;
            // IsEmpty depends on IsLoading, which may have just changed.
            OnPropertyChanged(nameof(IsEmpty));
        }
    }

    private void ApplyFilter()
    {
        // sayaçlar her zaman TÜM popülasyondan gelir; filtreden etkilenmez
        TotalCount   = _byId.Count;
        BusyCount    = _byId.Values.Count(x => x.State == CourierState.Busy);
        IdleCount    = _byId.Values.Count(x => x.State == CourierState.Idle);
        OfflineCount = _byId.Values.Count(x => x.State == CourierState.Offline);

        // Surrounding spaces are ignored, and an empty term matches every courier.
        var term = Search.Trim();
        // The result is ordered busy first, then idle, then offline or any other state, and each
        // group by name with case-insensitive Turkish comparison.
        var filtered = _byId.Values
            .Where(x => Filter switch
            {
                CourierFilter.Busy    => x.State == CourierState.Busy,
                CourierFilter.Idle    => x.State == CourierState.Idle,
                CourierFilter.Offline => x.State == CourierState.Offline,
                _                     => true
            })
            .Where(x => term.Length == 0 || Matches(x, term))
            .OrderBy(x => x.State switch
            {
                CourierState.Busy    => 0,   // meşgul önce
                CourierState.Idle    => 1,
                _                    => 2
            })
            .ThenBy(x => x.Name, StringComparer.Create(CultureInfo.GetCultureInfo("tr-TR"), true))
            .ToList();

        // First pass: removes items that are not in the result, walking backwards so that removals
        // do not shift indices still to be visited.
        for (var i = Visible.Count - 1; i >= 0; i--)
            if (!filtered.Contains(Visible[i]))
                Visible.RemoveAt(i);

        // Second pass: makes Visible[i] equal filtered[i] by moving an item that is present or
        // inserting a new one. For example, with Visible [A,B,C] and filtered [C,A], B is removed
        // to give [A,C], then C moves from 1 to 0 to give [C,A], and i=1 already matches.
        for (var i = 0; i < filtered.Count; i++)
        {
            if (i >= Visible.Count || !ReferenceEquals(Visible[i], filtered[i]))
            {
                var current = Visible.IndexOf(filtered[i]);
                if (current >= 0) Visible.Move(current, i);
                else Visible.Insert(i, filtered[i]);
            }
        }

        OnPropertyChanged(nameof(IsEmpty));
        // Raised after every projection so the map redraws with the current positions and filter.
        Refreshed?.Invoke();
    }

    /// <summary>
    /// Invariant rules with dotless ı folded to i, as the tables search, so dotted and dotless i
    /// fold and accents are ignored: "ayse" finds "Ayşe". The phone is compared without spaces:
    /// "532 1" matches "5321234".
    /// </summary>
    private static bool Matches(CourierItemViewModel item, string term)
    {
        var cmp = CultureInfo.InvariantCulture.CompareInfo;
        term = term.Replace('ı', 'i');

        if (cmp.IndexOf(item.Name.Replace('ı', 'i'), term, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0)
            return true;
        // The phone has spaces stripped on both sides and is compared ordinally, without the case
        // and accent rules used for the other fields.
        if (item.Phone is not null && item.Phone.Replace(" ", "").Contains(term.Replace(" ", ""), StringComparison.Ordinal))
            return true;
        // The order number is matched without the ı folding applied to the name and restaurant
        // name.
        if (item.Location.OrderNumber is not null &&
            cmp.IndexOf(item.Location.OrderNumber, term, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0)
            return true;
        if (item.Location.RestaurantName is not null &&
            cmp.IndexOf(item.Location.RestaurantName.Replace('ı', 'i'), term, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0)
            return true;
        return false;
    }

    /// <summary>
    /// Each search change re-filters locally; no request is made.
    /// </summary>
    partial void OnSearchChanged(string value) => ApplyFilter();

    /// <summary>
    /// The four Filter* flags are computed from Filter, so each one is re-raised here.
    /// </summary>
    partial void OnFilterChanged(CourierFilter value)
    {
        OnPropertyChanged(nameof(FilterAll));
        OnPropertyChanged(nameof(FilterBusy));
        OnPropertyChanged(nameof(FilterIdle));
        OnPropertyChanged(nameof(FilterOffline));
        ApplyFilter();
    }

    /// <summary>
    /// Keeps at most one item flagged IsSelected and asks the map to focus on a newly selected
    /// courier; clearing the selection requests no focus.
    /// </summary>
    partial void OnSelectedChanged(CourierItemViewModel? oldValue, CourierItemViewModel? newValue)
    {
        if (oldValue is not null) oldValue.IsSelected = false;
        if (newValue is not null)
        {
            newValue.IsSelected = true;
            FocusRequested?.Invoke(newValue);
        }
        OnPropertyChanged(nameof(HasSelection));
        Refreshed?.Invoke();
    }

    public override void Dispose()
    {
        _timer.Stop();
        // Cancelling ends any request in flight, and a later call to RefreshAsync returns at its
        // cancellation check.
        _cts.Cancel();
        _cts.Dispose();
    }
}
