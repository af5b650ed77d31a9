/*
 * Declares pricing and capacity settings: regions identified by province and district names, their
 * neighborhood lists, per-region price rules and surcharges, and closing order intake. It also
 * covers a single maxActivePackages capacity value and a bad-weather mode that is switched on and
 * off with separate calls.
 */
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;

namespace ObreNia.Desktop.Services.Api;

public interface IPricingApi
{
    Task<ApiOutcome<List<RegionPricingDto>>> GetRegionsAsync(CancellationToken ct = default);

    /// <summary>
    /// Regions are created from name strings but removed by a Guid.
    /// </summary>
    Task<ApiOutcome<RegionDto>> AddRegionAsync(string province, string district, CancellationToken ct = default);

    Task<ApiOutcome<int>> AddRegionNeighborhoodsAsync(string province, string district, IReadOnlyList<string> neighborhoods, CancellationToken ct = default);

    Task<ApiOutcome<int>> SetRegionNeighborhoodsAsync(string province, string district, IReadOnlyList<string> neighborhoods, CancellationToken ct = default);
    Task<ApiOutcome<bool>> RemoveRegionAsync(Guid regionId, CancellationToken ct = default);

    /// <summary>
    /// pricingModel and kilometerPricing are int codes. baseFeeAmount defaults to 0m while
    /// restaurantFeeAmount defaults to null, so omitting both sends 0 for one and null for the
    /// other.
    /// </summary>
    Task<ApiOutcome<bool>> SetRuleAsync(Guid regionId, int? pricingModel, decimal feeAmount, int kilometerPricing, IReadOnlyList<PricingTierDto> tiers, decimal baseFeeAmount = 0m, decimal? restaurantFeeAmount = null, CancellationToken ct = default);

    Task<ApiOutcome<bool>> SetOrderIntakeAsync(Guid regionId, bool closed, CancellationToken ct = default);

    Task<ApiOutcome<int>> GetCapacityAsync(CancellationToken ct = default);

    Task<ApiOutcome<int>> SetCapacityAsync(int maxActivePackages, CancellationToken ct = default);

    Task<ApiOutcome<BadWeatherStateDto>> GetBadWeatherStateAsync(CancellationToken ct = default);

    Task<ApiOutcome<bool>> SetSurchargeAsync(Guid regionId, decimal surcharge, CancellationToken ct = default);

    Task<ApiOutcome<bool>> ActivateBadWeatherAsync(CancellationToken ct = default);

    Task<ApiOutcome<bool>> DeactivateBadWeatherAsync(CancellationToken ct = default);
}
