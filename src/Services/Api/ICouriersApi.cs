/*
 * Declares the courier operations of the panel client, along with toggles for whether a restaurant
 * is active and whether it may use its own couriers, and a document download. Every call is
 * asynchronous, takes an optional cancellation token and returns its result wrapped in ApiOutcome.
 */
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;

namespace ObreNia.Desktop.Services.Api;

public interface ICouriersApi
{
    Task<ApiOutcome<List<CourierDto>>> ListCouriersAsync(CancellationToken ct = default);

    Task<ApiOutcome<List<CourierSalaryPlanDto>>> ListSalaryPlansAsync(CancellationToken ct = default);

    /// <summary>
    /// Applies one salary plan to the whole list of courier ids in a single call. Period and amount
    /// are optional, so a caller that passes only ids sends null and 0.
    /// </summary>
    Task<ApiOutcome<int>> SetSalaryPlansAsync(IReadOnlyList<Guid> courierIds, int? period = null, decimal amount = 0, CancellationToken ct = default);

    Task<ApiOutcome<CourierDetailDto>> GetCourierDetailAsync(Guid id, CancellationToken ct = default);

    Task<ApiOutcome<Guid>> CreateCourierAsync(CourierForm form, CancellationToken ct = default);

    Task<ApiOutcome<Guid>> UpdateCourierAsync(Guid id, CourierForm form, CancellationToken ct = default);

    Task<ApiOutcome<bool>> DeleteCourierAsync(Guid id, CancellationToken ct = default);

    Task<ApiOutcome<bool>> SetCourierActiveAsync(Guid id, bool active, CancellationToken ct = default);

    Task<ApiOutcome<bool>> SetRestaurantActiveAsync(Guid id, bool active, CancellationToken ct = default);

    Task<ApiOutcome<bool>> SetRestaurantOwnCourierAsync(Guid id, bool allowed, CancellationToken ct = default);

    /// <summary>
    /// kind is a plain string, so this signature does not check which values are accepted.
    /// </summary>
    Task<ApiOutcome<DownloadedFile>> DownloadDocumentAsync(Guid id, string kind, CancellationToken ct = default);
}
