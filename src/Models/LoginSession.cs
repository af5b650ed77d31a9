namespace ObreNia.Desktop.Models;

/// <summary>The signed-in user as the login reply gives it.</summary>
public sealed record LoginSession(Guid UserId, string DisplayName, string Role, Guid? CourierCompanyId);
