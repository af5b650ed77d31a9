/*
 * Declares a single call that returns courier locations as a read-only list wrapped in ApiOutcome.
 */
using ObreNia.Desktop.Models;

namespace ObreNia.Desktop.Services.Api;

public interface ITrackingApi
{
    Task<ApiOutcome<IReadOnlyList<CourierLocation>>> GetTrackingAsync(CancellationToken ct = default);
}
