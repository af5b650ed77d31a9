using System;
using System.Net;
using System.Net.Http;
using Microsoft.AspNetCore.SignalR.Client;
using ObreNia.Desktop.Services.Updates;

namespace ObreNia.Desktop.Services.Realtime;

/// <summary>SignalR yeniden bağlanma politikası. Sunucu 426 (güncelleme gerekli) döndürdüğünde
/// yeniden denenmez; kullanıcıya güncelleme sinyali verilir. Diğer hatalarda sabit gecikmelerle
/// sınırlı sayıda yeniden denenir.</summary>
public sealed class UpdateAwareRetryPolicy : IRetryPolicy
{
    /// <summary>
    /// Up to four retries, at 0, 2, 10 and 30 s. The fifth attempt returns null, which stops
    /// automatic reconnect.
    /// </summary>
    private static readonly TimeSpan?[] Delays = [TimeSpan.Zero, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(30)];

    public TimeSpan? NextRetryDelay(RetryContext retryContext)
    {
        if (IsUpdateRequired(retryContext.RetryReason))
        {
            // Anlamsız: aynı istemci tekrar bağlanınca yine 426 alır. Kullanıcıya güncelleme söyle, dur.
            UpdateRequiredSignal.Raise();
            return null;
        }
        // For example, PreviousRetryCount 3 waits 30 s and 4 gives up.
        return retryContext.PreviousRetryCount < Delays.Length ? Delays[retryContext.PreviousRetryCount] : null;
    }

    public static bool IsUpdateRequired(Exception? exception)
    {
        // The inner-exception chain is walked because the 426 error is usually wrapped by the
        // SignalR client.
        for (var current = exception; current is not null; current = current.InnerException)
        {
            if (current is HttpRequestException { StatusCode: HttpStatusCode.UpgradeRequired })
                return true;
        }
        return false;
    }
}
