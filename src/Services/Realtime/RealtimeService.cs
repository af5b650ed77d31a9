/*
 * Keeps a SignalR connection to the company's order hub and turns its order-created and
 * order-updated messages into AppEvents calls on the UI thread. Start launches a background loop
 * that builds the connection and retries the first StartAsync every 15 seconds. The loop ends on
 * success, on cancellation, or when the server answers 426. Drops after a successful start are
 * left to the automatic reconnect policy. DisposeAsync cancels the loop and disposes the
 * connection.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.Http.Connections;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.Services.Updates;

namespace ObreNia.Desktop.Services.Realtime;

/// <summary>Şirket hub kanalı: sipariş olaylarını dinler. Olaylar UI thread'ine gider.</summary>
public sealed class RealtimeService : IAsyncDisposable
{
    private readonly ApiClient _client;
    private readonly Guid _companyId;
    private readonly AppEvents _events;
    private HubConnection? _connection;
    private CancellationTokenSource? _cts;

    public RealtimeService(ApiClient client, Guid companyId, AppEvents events)
    {
        _client = client;
        _companyId = companyId;
        _events = events;
    }

    /// <summary>
    /// False before the connection is built, and whenever it is reconnecting or disconnected.
    /// </summary>
    public bool IsConnected => _connection?.State == HubConnectionState.Connected;

    public void Start()
    {
        _cts = new CancellationTokenSource();
        _ = ConnectLoopAsync(_cts.Token);
    }

    private async Task ConnectLoopAsync(CancellationToken ct)
    {
        // Resolved against the client's base address; the version is escaped because it goes into
        // the query string.
        var url = new Uri(_client.BaseAddress, $"api/internal/hubs/courier-company?companyId={_companyId}&desktopVersion={Uri.EscapeDataString(AppInfo.Version)}");

        _connection = new HubConnectionBuilder()
            .WithUrl(url, options =>
            {
                if (!string.IsNullOrEmpty(_client.InternalKey))
                    options.Headers["X-Internal-Api-Key"] = _client.InternalKey!;
                options.Headers["X-ObreNia-Desktop-Version"] = AppInfo.Version;
                // The token object is captured when the connection is built; the provider reads
                // its Token each time SignalR asks for one.
                var tokens = _client.Tokens;
                if (tokens is not null)
                    options.AccessTokenProvider = () => Task.FromResult<string?>(tokens.Token);
            })
            .WithAutomaticReconnect(new UpdateAwareRetryPolicy())
            .Build();

        _connection.On<System.Text.Json.JsonElement>("order-created", payload =>
        {
            var restaurant = payload.TryGetProperty("restaurantName", out var r) ? r.GetString() : null;
            var number = payload.TryGetProperty("orderNumber", out var n) ? n.GetString() : null;
            // Missing fields fall back to "Mağaza" and an empty order number; Post moves the raise
            // onto the UI thread.
            Dispatcher.UIThread.Post(() => _events.RaiseOrderCreated(restaurant ?? "Mağaza", number ?? ""));
        });
        _connection.On<System.Text.Json.JsonElement>("order-updated", payload =>
        {
            // Messages whose orderId is missing or does not parse as a GUID are ignored.
            if (payload.TryGetProperty("orderId", out var orderId) && orderId.TryGetGuid(out var id))
                Dispatcher.UIThread.Post(() => _events.RaiseOrderUpdated(id));
        });

        // Covers only the first start, which the automatic reconnect policy does not retry.
        while (!ct.IsCancellationRequested)
        {
            try
            {
                await _connection.StartAsync(ct);
                break;
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex) when (UpdateAwareRetryPolicy.IsUpdateRequired(ex))
            {
                // A 426 cannot succeed on retry, so the update signal is raised and the loop
                // stops.
                UpdateRequiredSignal.Raise();
                break;
            }
            catch (Exception)
            {
                try { await Task.Delay(TimeSpan.FromSeconds(15), ct); }
                catch (OperationCanceledException) { break; }
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Cancelling first ends any pending StartAsync or delay before the connection is disposed.
        _cts?.Cancel();
        if (_connection is not null) await _connection.DisposeAsync();
        _cts?.Dispose();
    }
}
