/*
 * Immutable courier record whose computed properties derive a display name and document-presence
 * flags from the stored fields.
 */
namespace ObreNia.Desktop.Models.Api;

public sealed record CourierDto(
   System.Guid Id,
   string FirstName,
   string LastName,
   string Email,
   string Phone,
   int VehicleType,
   int? BloodGroup,
   string? PhotoContentType,
   int? ExperienceYears,
   string? DriverLicenseNumber,
   string? DriverLicenseClasses,
   System.DateOnly? DriverLicenseExpiresOn,
   string? DriverLicenseFrontContentType,
   string? DriverLicenseBackContentType,
   string? CriminalRecordContentType,
   int Status,
   bool IsDeleted)
{
   /// <summary>
   /// Trim removes the joining space when one name is empty, so FirstName "X" with LastName ""
   /// gives "X".
   /// </summary>
   public string FullName => (FirstName + " " + LastName).Trim();
   /// <summary>
   /// Each Has flag is true only for a non-null, non-empty content type, and whitespace counts as
   /// present.
   /// </summary>
   public bool HasPhoto => !string.IsNullOrEmpty(PhotoContentType);
   public bool HasLicenseFront => !string.IsNullOrEmpty(DriverLicenseFrontContentType);
   public bool HasLicenseBack => !string.IsNullOrEmpty(DriverLicenseBackContentType);
   public bool HasCriminalRecord => !string.IsNullOrEmpty(CriminalRecordContentType);
}
