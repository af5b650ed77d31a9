namespace ObreNia.Desktop.Services.Api;

/// <summary>A file the user picked, to be sent as one part of a multipart form.</summary>
public sealed record UploadFile(string FileName, string ContentType, byte[] Bytes);

/// <summary>The courier form's fields, sent as multipart on create and update.</summary>
public sealed class CourierForm
{
    public string FirstName { get; init; } = "";
    public string LastName { get; init; } = "";
    public string? Email { get; init; }
    public string? Phone { get; init; }
    public int? VehicleType { get; init; }
    public int? BloodGroup { get; init; }
    public string? Tckn { get; init; }
    public string? Iban { get; init; }
    public int? ExperienceYears { get; init; }
    public string? DriverLicenseNumber { get; init; }
    public List<string> DriverLicenseClasses { get; init; } = [];
    public DateOnly? DriverLicenseExpiresOn { get; init; }
    public UploadFile? Photo { get; init; }
    public UploadFile? DriverLicenseFront { get; init; }
    public UploadFile? DriverLicenseBack { get; init; }
    public UploadFile? CriminalRecord { get; init; }
}

/// <summary>The bank transfer notice of a top-up, with its optional receipt.</summary>
public sealed class TransferNotifyForm
{
    public string SenderName { get; init; } = "";
    public DateOnly TransferDate { get; init; }
    public string? TransferTime { get; init; }
    public string? UserNote { get; init; }
    public string? BankTransactionRef { get; init; }
    public UploadFile? Receipt { get; init; }
}
