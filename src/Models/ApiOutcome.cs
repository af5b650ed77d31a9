namespace ObreNia.Desktop.Models;

/// <summary>
/// Result of one API call: the value on success, otherwise the user-facing error text with the HTTP
/// status and the server's error code (errors.code) when there was one.
/// </summary>
public sealed record ApiOutcome<T>(bool IsSuccess, T? Value, string? Error = null, string? Message = null,
    int? StatusCode = null, string? Code = null)
{
    public static ApiOutcome<T> Ok(T? value, string? message = null) => new(true, value, null, message);

    public static ApiOutcome<T> Fail(string? error, int? statusCode = null, string? code = null) =>
        new(false, default, error ?? "İşlem tamamlanamadı.", null, statusCode, code);

    public static ApiOutcome<T> FailFrom<TOther>(ApiOutcome<TOther> other) =>
        new(false, default, other.Error, other.Message, other.StatusCode, other.Code);
}
