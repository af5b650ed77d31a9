using System.Net.Http;
using ObreNia.Desktop.Services.Api;

namespace ObreNia.Desktop.Services.Logging;

/// <summary>
/// Panele bekleyen kayıtları periyodik olarak <c>POST /api/internal/desktop-logs</c>'a yollar.
/// <c>_api.CompanyId</c> gövdeye yazılıyor.
/// Ağ başarısızsa kayıtlar buffer'da kalır → sonraki tick'te tekrar denenir.
/// Asla fırlatmaz.
/// </summary>
public sealed class LogUploader : IDisposable
{
    /// <summary>
    /// At most 100 entries go per POST; a larger backlog drains 100 per tick.
    /// </summary>
    private const int BatchSize = 100;
    private readonly HttpPanelApi _api;
    private readonly CancellationTokenSource _cts = new();
    private readonly Task _loop;

    public LogUploader(HttpPanelApi api)
    {
        _api = api;
        // The loop starts from the constructor on a pool thread, so uploading begins as soon as
        // the instance exists.
        _loop = Task.Run(RunAsync);
    }

    private async Task RunAsync()
    {
        try
        {
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(60));
            // İlk tur hemen — açılış + ilk yollama hızlı; sonra 60 sn'de bir tekrar
            await FlushAsync();
            // The cancelled token makes the wait throw, which ends the loop; Dispose relies on
            // this.
            while (await timer.WaitForNextTickAsync(_cts.Token))
                await FlushAsync();
        }
        catch (OperationCanceledException) { /* kapanırken */ }
    }

    /// <summary>Bekleyen kayıtları sunucuya yolla; başarısızsa dokunma (sonraki ture kadar tekrar).</summary>
    public async Task FlushAsync()
    {
        try
        {
            // Entries are only peeked here and removed after a successful send, so a failed send
            // leaves the same batch for the next try.
            var batch = AppLog.PeekPending(BatchSize);
            if (batch.Count == 0) return;

            var payload = new
            {
                appVersion = AppInfo.Version,
                machineName = AppInfo.MachineName,
                companyId = _api.CompanyId,
                entries = batch.Select(x => new { timeUtc = x.TimeUtc, level = x.Level, source = x.Source, message = x.Message }),
            };

            // This call goes through SendCoreAsync, whose failure logging skips "desktop-logs"
            // paths, so a failing upload does not add new entries about itself.
            var result = await _api.Client.SendActionAsync(HttpMethod.Post, "api/internal/desktop-logs", payload, _cts.Token);
            // RemovePending drops by count, which assumes the pending queue's head is still the
            // peeked batch.
            if (result.IsSuccess)
                AppLog.RemovePending(batch.Count);
        }
        catch (Exception) when (!_cts.IsCancellationRequested)
        {
            // Yıkma: bir sonraki turda tekrar denenir.
        }
        catch (OperationCanceledException) { /* kapanışta */ }
    }

    public void Dispose()
    {
        // Cancelling first makes the timer wait and any in-flight send stop; the two-second wait
        // bounds shutdown if the send is slow.
        _cts.Cancel();
        try { _loop.Wait(TimeSpan.FromSeconds(2)); } catch { }
        _cts.Dispose();
    }
}
