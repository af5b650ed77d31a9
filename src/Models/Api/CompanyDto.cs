/*
 * Immutable records carrying company data, each company nesting a list of its region records.
 */
namespace ObreNia.Desktop.Models.Api;

public sealed record RegionDto(Guid Id, string Province, string District);
/// <summary>
/// SupportPhone defaults to null when a caller omits it.
/// </summary>
public sealed record CompanyDto(
    Guid Id, string Name, string AuthorizedFirstName, string AuthorizedLastName, string? AuthorizedPhone,
    decimal WalletCredit, bool IsActive, int CourierCount,
    List<RegionDto> Regions, bool HasPhoto, string? SupportPhone = null);
