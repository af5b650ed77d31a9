namespace ObreNia.Desktop.Models.Api;

/// <summary>A store of the company as the store list gives it; Status 2 passive, 4 active.</summary>
public sealed record CompanyRestaurantDto(Guid Id, string BusinessName, string? ContactPhone, string? City,
    string? District, string? Neighborhood, int Status, bool AutoDispatchEnabled, bool HasLogo,
    decimal? CompanyFeeAmount, bool OwnCourierAllowed);

/// <summary>The store form's body for create and update; Password is sent on create only.</summary>
public sealed class RestaurantRequest
{
    public Guid Id { get; set; }
    public string BusinessName { get; set; } = "";
    /// <summary>1 VKN, 2 TCKN.</summary>
    public int TaxIdentityType { get; set; } = 1;
    public string TaxIdentityNumber { get; set; } = "";
    public string ContactFirstName { get; set; } = "";
    public string ContactLastName { get; set; } = "";
    public string ContactEmail { get; set; } = "";
    public string ContactPhone { get; set; } = "";
    public string? Iban { get; set; }
    public string? Password { get; set; }
    public List<Guid> ActivityIds { get; set; } = [];
    public AddressDto Address { get; set; } = new();
}

public sealed class AddressDto
{
    public string City { get; set; } = "";
    public string District { get; set; } = "";
    public string Neighborhood { get; set; } = "";
    public string AddressLine { get; set; } = "";
    public string? PostalCode { get; set; }
    public string? GooglePlaceId { get; set; }
    public string? FormattedAddress { get; set; }
    public decimal Latitude { get; set; }
    public decimal Longitude { get; set; }
}

/// <summary>A store loaded for editing, with its activities and its IBAN masked and in full.</summary>
public sealed record RestaurantEditDto(RestaurantRequest Restaurant, List<ActivityOptionDto> Activities,
    bool HasLogo, string? MaskedIban, string? Iban);

public sealed record OverdraftDto(string BusinessName, decimal WalletBalance, decimal OverdraftLimit,
    decimal OverdraftDebt = 0, bool FreeService = false);

public sealed record RestaurantMetricsDto(int Days, List<RestaurantMetricDto> TopByOrderCount,
    List<RestaurantMetricDto> TopByEarning);

public sealed record RestaurantMetricDto(Guid RestaurantId, string RestaurantName, int OrderCount, decimal Earning);

/// <summary>Top-up states (see TurkishLabels.TopUpStatus for their texts).</summary>
public static class TopUpStatuses
{
    public const int WaitingBankTransfer = 1;
    public const int AwaitingReview = 2;
    public const int Approved = 3;
    public const int Rejected = 4;
    public const int Cancelled = 5;
}

/// <summary>A courier's application status (see TurkishLabels.ApplicationStatus).</summary>
public enum CourierStatus
{
    Deleted = 0,
    Pending = 1,
    Ready = 2,
    Rejected = 3,
    Active = 4,
}
