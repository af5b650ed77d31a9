/*
 * Immutable records for region pricing with tiers, the bad-weather state with its affected
 * regions, and a courier's active package limit.
 */
using System;
using System.Collections.Generic;

namespace ObreNia.Desktop.Models.Api;

/// <summary>
/// The trailing parameters default to an empty neighborhood and zero fees, so callers may omit
/// them.
/// </summary>
public sealed record RegionPricingDto(
    Guid Id,
    string Province,
    string District,
    int? PricingModel,
    decimal? FeeAmount,
    decimal BadWeatherSurcharge,
    int KilometerPricing,
    bool OrderIntakeClosed,
    List<PricingTierDto> Tiers,
    string Neighborhood = "",
    decimal BaseFeeAmount = 0m,
    decimal RestaurantFeeAmount = 0m)
{
    /// <summary>
    /// A region has a pricing rule only when PricingModel is set; FeeAmount and Tiers are not
    /// checked.
    /// </summary>
    public bool HasRule => PricingModel is not null;
}

public sealed record BadWeatherRegionDto(
    Guid Id,
    string Province,
    string District,
    int? PricingModel,
    decimal? FeeAmount,
    decimal Surcharge,
    string Neighborhood = "");

public sealed record BadWeatherStateDto(
    bool IsActive,
    DateTimeOffset? StartedAtUtc,
    List<BadWeatherRegionDto> Regions);

public sealed record CourierCapacityDto(
    int MaxActivePackages);
