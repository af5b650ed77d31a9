namespace ObreNia.Desktop.Services;

/// <summary>
/// Demonun bağlanacağı API taban adresini doğrular: canlı sunucuya farkında olmadan istek gitmesin diye yalnız
/// localhost (veya .localhost alt alan adı) kabul edilir, başka adrese kapalı kalır.
/// </summary>
public static class LocalEndpointGuard
{
    public static bool TryValidate(string? text, out Uri? uri, out string? error)
    {
        uri = null;
        // Only absolute http or https addresses pass. Relative paths and other schemes get the
        // format error.
        if (!Uri.TryCreate((text ?? "").Trim(), UriKind.Absolute, out var parsed)
            || parsed.Scheme != Uri.UriSchemeHttp && parsed.Scheme != Uri.UriSchemeHttps)
        {
            return Fail("API adresi geçerli değil. Örnek: http://localhost:5156", out error);
        }
        var host = parsed.Host;
        if (host is not ("localhost" or "127.0.0.1" or "::1" or "[::1]")
            && !host.EndsWith(".localhost", StringComparison.OrdinalIgnoreCase))
        {
            return Fail("Bu demo yalnızca yerel adreslere (localhost) bağlanır; canlı sunucuya istek gönderilmez.", out error);
        }
        // uri stays null on every failure path.
        uri = parsed;
        error = null;
        return true;
    }

    private static bool Fail(string message, out string? error)
    {
        error = message;
        return false;
    }
}
