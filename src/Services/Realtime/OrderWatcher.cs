using System;
using System.Collections.Generic;
using Avalonia.Threading;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services.Api;

namespace ObreNia.Desktop.Services.Realtime;

/// <summary>SignalR yokken (ör. hub dağıtımı başlığı reddettiğinde) bile yeni siparişe ses çalmak
/// için hafif yedek: 15 sn'de bir günün siparişlerini yoklar, yalnızca uygulama açıkken çalışır.</summary>
public sealed class OrderWatcher : IDisposable
{
    private readonly AppServices _services;
    private readonly Func<bool> _isRealtimeConnected;
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(15) };
    private readonly Dictionary<Guid, string> _known = new();
    private bool _hasBaseline;
    private bool _busy;

    public OrderWatcher(AppServices services, Func<bool> isRealtimeConnected)
    {
        _services = services;
        _isRealtimeConnected = isRealtimeConnected;
        _timer.Tick += async (_, _) => await PollAsync();
    }

    public void Start() => _timer.Start();

    private async System.Threading.Tasks.Task PollAsync()
    {
        // Polling is skipped while the hub is connected or an earlier poll is still running, so
        // ticks never overlap. The hub announces orders itself, so the first poll after it drops
        // takes a fresh baseline instead of announcing them again.
        if (_busy) return;
        if (_isRealtimeConnected()) { _hasBaseline = false; return; }
        _busy = true;
        try
        {
            var today = Clock.IstanbulToday;
            // Only the first 50 of today's orders are compared; anything beyond that is never
            // fingerprinted.
            var result = await _services.Api.ListOrdersAsync(today, today, 50);
            if (!result.IsSuccess) return;
            foreach (OrderListItemDto order in result.Value)
            {
                // Only a change in status, courier or prepared flag counts as an update. Other
                // field changes are ignored.
                var fingerprint = $"{order.Status}|{order.AssignedCourierId}|{order.RestaurantPrepared}";
                if (!_known.TryGetValue(order.OrderId, out var previous))
                {
                    // The first successful poll only records the baseline, so existing orders do
                    // not set off a new-order sound at startup.
                    if (_hasBaseline) _services.Events.RaiseOrderCreated(order.RestaurantName, order.OrderNumber);
                }
                else if (previous != fingerprint)
                {
                    _services.Events.RaiseOrderUpdated(order.OrderId);
                }
                _known[order.OrderId] = fingerprint;
            }
            // A failed fetch returns before this point and leaves the baseline unset.
            _hasBaseline = true;
        }
        finally
        {
            _busy = false;
        }
    }

    public void Dispose() => _timer.Stop();
}
