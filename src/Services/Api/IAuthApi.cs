using ObreNia.Desktop.Models;

namespace ObreNia.Desktop.Services.Api;

/// <summary>
/// Phone-and-password sign-in; a successful outcome carries the LoginSession.
/// </summary>
public interface IAuthApi
{
    /// <summary>ورود با شماره موبایل و رمز.</summary>
    Task<ApiOutcome<LoginSession>> LoginAsync(string phone, string password, CancellationToken ct = default);
}
