namespace ObreNia.Desktop.Services;

/// <summary>
/// Yerel geliştirme kolaylıkları: çalışan yerel API'yi bulur; iç anahtarı ortam değişkeninden, .env dosyasından
/// ya da API'nin User Secrets'ından okur.
/// </summary>
public static class LocalDevConfig
{
    /// <summary>API'nin varsayılan yerel adresleri (http 5156, https 7263).</summary>
    public static readonly string[] CandidateApiUrls = ["http://localhost:5156", "https://localhost:7263"];

    /// <summary>
    /// Folder name under the user-secrets directory that holds the API's secrets.json.
    /// </summary>
    private const string ApiUserSecretsId = "obrenia-api";

    /// <summary>Adres kutusu boş kaldığında: çalışan yerel API bulunursa otomatik önerilir.</summary>
    public static async Task<Uri?> FindRunningApiAsync(CancellationToken ct = default)
    {
        // A 2-second timeout per candidate caps the probe at about 4 seconds.
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
        foreach (var candidate in CandidateApiUrls)
        {
            try
            {
                // Any HTTP response counts as running, even an error status. Only connection
                // failures and timeouts move on to the next address.
                using var res = await http.GetAsync(candidate + "/health", ct);
                return new Uri(candidate);
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
            }
        }
        return null;
    }

    /// <summary>
    /// İç senkronizasyon anahtarı: önce ortam değişkeni, sonra .env, en son API'nin User Secrets'ındaki InternalApi:Key.
    /// </summary>
    public static string? TryReadInternalKey()
        => Environment.GetEnvironmentVariable("OBRENIA_INTERNAL_API_KEY") is { } envKey && !string.IsNullOrWhiteSpace(envKey)
           ? envKey.Trim()
           : TryReadFromDotEnv() ?? TryReadFromUserSecrets();

    /// <summary>
    /// Repo kökündeki .env dosyasından INTERNAL_API_KEY=... satırını okur.
    /// </summary>
    private static string? TryReadFromDotEnv()
    {
        // The first directory that holds both .env and ObreNia-Base.slnx ends the whole search,
        // even if its .env has no key. The second start root is walked only when the first walk
        // finds no such directory.
        try
        {
            // Çalışma klasöründen yukarı çık ve ObreNia-Base.slnx'in yanındaki .env'i ara.
            foreach (var startRoot in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                // Walks up to the filesystem root.
                for (var d = new DirectoryInfo(startRoot); d != null; d = d.Parent)
                {
                    var envPath = Path.Combine(d.FullName, ".env");
                    if (!File.Exists(envPath) || !File.Exists(Path.Combine(d.FullName, "ObreNia-Base.slnx"))) continue;
                    foreach (var raw in File.ReadLines(envPath))
                    {
                        var line = raw.Trim();
                        // Only the first INTERNAL_API_KEY= line counts. A space before "=" or a
                        // leading "export " doesn't match.
                        if (line.StartsWith('#') || !line.StartsWith("INTERNAL_API_KEY=", StringComparison.Ordinal)) continue;
                        // Surrounding quotes are stripped, so "'abc'" gives abc.
                        var v = line["INTERNAL_API_KEY=".Length..].Trim().Trim('"', '\'');
                        return string.IsNullOrWhiteSpace(v) ? null : v;
                    }
                    return null;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        return null;
    }

    /// <summary>
    /// API'nin User Secrets'ı (secrets.json) içindeki `InternalApi:Key`. İki biçim de desteklenir:
    /// düz anahtarlı `"InternalApi:Key"` ya da iç içe `"InternalApi": { "Key": "..." }`.
    /// </summary>
    private static string? TryReadFromUserSecrets()
    {
        try
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Windows uses %APPDATA%\Microsoft\UserSecrets\<id>\secrets.json. Other systems use
            // ~/.microsoft/usersecrets/<id>/secrets.json.
            var path = OperatingSystem.IsWindows()
                ? Path.Combine(appData, "Microsoft", "UserSecrets", ApiUserSecretsId, "secrets.json")
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".microsoft", "usersecrets", ApiUserSecretsId, "secrets.json");
            if (!File.Exists(path)) return null;

            // Comments are skipped, but any other malformed JSON throws JsonException and yields
            // null.
            using var doc = System.Text.Json.JsonDocument.Parse(File.ReadAllText(path), new System.Text.Json.JsonDocumentOptions { CommentHandling = System.Text.Json.JsonCommentHandling.Skip });
            var root = doc.RootElement;
            // The flat key is checked first, so it wins when both forms are present. A non-string
            // value falls through to the nested form.
            if (root.TryGetProperty("InternalApi:Key", out var flat) && flat.ValueKind == System.Text.Json.JsonValueKind.String)
                return NullIfBlank(flat.GetString());
            if (root.TryGetProperty("InternalApi", out var nested) && nested.ValueKind == System.Text.Json.JsonValueKind.Object
                && nested.TryGetProperty("Key", out var key) && key.ValueKind == System.Text.Json.JsonValueKind.String)
                return NullIfBlank(key.GetString());
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Text.Json.JsonException) { }
        return null;
    }

    private static string? NullIfBlank(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
