/*
 * Holds a password reset token and its lifetime in seconds.
 */
namespace ObreNia.Desktop.Models.Api;

public sealed record PasswordResetToken(string ResetToken, int ExpiresInSeconds);
