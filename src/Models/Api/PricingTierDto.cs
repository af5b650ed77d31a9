namespace ObreNia.Desktop.Models.Api;

/// <summary>
/// One bracket of a distance-based pricing config.
/// </summary>
public sealed record PricingTierDto(decimal? UpToKilometers, decimal FeeAmount);
