/*
 * Declares restaurant management calls: listing, loading an edit DTO, creating and updating from a
 * RestaurantRequest, overdraft and fee settings, auto-dispatch for one restaurant or for all at
 * once, and a logo download.
 */
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;

namespace ObreNia.Desktop.Services.Api;

public interface IRestaurantsApi
{
    Task<ApiOutcome<List<CompanyRestaurantDto>>> ListRestaurantsAsync(CancellationToken ct = default);

    Task<ApiOutcome<RestaurantEditDto>> GetRestaurantEditAsync(Guid id, CancellationToken ct = default);

    Task<ApiOutcome<Guid>> CreateRestaurantAsync(RestaurantRequest request, CancellationToken ct = default);

    /// <summary>
    /// Unlike the per-restaurant calls here, update takes no separate id, so the target must be
    /// identified inside the request.
    /// </summary>
    Task<ApiOutcome<Guid>> UpdateRestaurantAsync(RestaurantRequest request, CancellationToken ct = default);

    Task<ApiOutcome<OverdraftDto>> GetOverdraftAsync(Guid id, CancellationToken ct = default);

    /// <summary>
    /// amount is nullable, and the result is a nullable decimal as well.
    /// </summary>
    Task<ApiOutcome<decimal?>> SetRestaurantFeeAsync(Guid id, decimal? amount, CancellationToken ct = default);

    Task<ApiOutcome<bool>> SetOverdraftAsync(Guid id, decimal limit, bool freeService, CancellationToken ct = default);

    Task<ApiOutcome<bool>> SetAutoDispatchAsync(Guid id, bool enabled, CancellationToken ct = default);

    Task<ApiOutcome<bool>> SetAllAutoDispatchAsync(bool enabled, CancellationToken ct = default);

    Task<ApiOutcome<DownloadedFile>> DownloadLogoAsync(Guid id, CancellationToken ct = default);
}
