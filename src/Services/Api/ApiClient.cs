using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Services.Logging;
using ObreNia.Desktop.Services.Updates;

namespace ObreNia.Desktop.Services.Api;

/// İkili dosya yanıtı — sunucu tarafında <c>File(bytes, contentType, fileName)</c> ile üretilen
/// rapor dosyaları (yolcu manifesti, TÜİK EK-5, ...) ham bayt, MIME türü ve dosya adıyla iner.
public sealed record DownloadedFile(byte[] Bytes, string ContentType, string? FileName);

/// ApiResponse<T> zarfı, JWT anahtarı, dahili API anahtarı,
/// hata çözümleme. TÜM HTTP burada — ViewModel'ler bunu çağırır.<para/>
/// <b>Sessiz hata yutulmaz:</b> aşağıdaki catch'ler (OperationCanceledException /
/// HttpRequestException / JsonException) API'ye ulaşılamama, zaman aşımı, çözümlenemeyen
/// yanıt gibi açıklanabilir durumları BEKLENEN hata olarak ele alır: kullanıcıya
/// Türkçe bir mesaj döndürülür VE kısa bir kayıt log dosyasına (<see cref="AppLog"/>) kaynak
/// <c>api</c> ile yazılır — böylece "sunucu yanıtı çözümlenemedi" / "zaman aşımı" gibi
/// sorunlar sonradan teşhis edilebilir.
public sealed class ApiClient : IDisposable
{
    /// Desktop sürüm header'ı. Tüm isteklere SABİT olarak eklenir;
    /// değeri <see cref="AppInfo.Version"/>. Sunucu 426 döndürürse
    /// <see cref="UpdateRequiredSignal"/> tetiklenir ve sonraki istekler kısa devre yapılır.
    public const string VersionHeader = "X-ObreNia-Desktop-Version";

    /// <summary>
    /// Error code given to callers for 426 replies, both the first one and every short-circuited
    /// call after it.
    /// </summary>
    public const string UpdateRequiredCode = "update_required";

    /// <summary>
    /// Web defaults give camelCase names; the same options serialize request bodies and read
    /// responses.
    /// </summary>
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        PropertyNameCaseInsensitive = true,
    };

    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(20);
    /// <summary>
    /// File uploads and downloads get five minutes; all other calls get the 20-second
    /// DefaultTimeout.
    /// </summary>
    private static readonly TimeSpan UploadTimeout = TimeSpan.FromMinutes(5);

    private readonly HttpClient _http;

    /// Connection token state — login sonrası JWT paylaşılır; null ise Desktop token-auth moduna geçmiyor.
    /// Panel tek JWT, Desktop de aynı store'dan okuyor.
    public AuthTokenStore? Tokens { get; }
    /// <summary>
    /// True only when a token store was supplied; the store may still have no token yet.
    /// </summary>
    public bool UsesToken => Tokens is not null;

    public Uri BaseAddress { get; }
    public string InternalKey { get; }

    /// 426 Upgrade Required: aynı sürüm takılıysa tüm sonraki istekler kalıcı olarak aynı yanıtı verir.
    /// Kullanıcı uygulamayı kapatıp güncellenmiş sürümle yeniden açana kadar bu mesajla kısa devre yapılır.
    private volatile string? _updateRequiredMessage;

    public ApiClient(Uri baseAddress, string? internalKey = null, AuthTokenStore? tokens = null, HttpMessageHandler? handler = null)
    {
        BaseAddress = baseAddress;
        // A null key is kept as an empty string so the property never returns null.
        InternalKey = internalKey ?? "";
        Tokens = tokens;

        _http = handler is null ? new HttpClient() : new HttpClient(handler);
        _http.BaseAddress = baseAddress;
        // Zaman aşımı istek bazında uygulanır (ApiOutcome döndürür); iptalde hâlâ OperationCanceledException
        _http.Timeout = Timeout.InfiniteTimeSpan;
        // The key header is sent only when a key is set; an empty key sends no header at all.
        if (!string.IsNullOrEmpty(internalKey))
            _http.DefaultRequestHeaders.Add("X-Internal-Api-Key", internalKey);
        // TryAddWithoutValidation keeps any version text from being rejected by header format
        // checks.
        _http.DefaultRequestHeaders.TryAddWithoutValidation(VersionHeader, AppInfo.Version);
    }

    // ── Okuma (ApiOutcome<T>) ────────────────────────────────────────────────
    public async Task<ApiOutcome<T>> GetAsync<T>(string path, CancellationToken ct = default) =>
        await SendCoreAsync(
            () => new HttpRequestMessage(HttpMethod.Get, path),
            DefaultTimeout,
            ct,
            async (response, token) =>
            {
                // A JSON body of "null" yields no data and is reported as a failure rather than an
                // empty success.
                var data = await response.Content.ReadFromJsonAsync<T>(Json, token);
                return data is null
                    ? ApiOutcome<T>.Fail("Sunucudan boş bir yanıt alındı.")
                    : ApiOutcome<T>.Ok(data);
            });

    // ── POST/PUT/PATCH/DELETE (ApiOutcome<T>) — backend {success,data} döndür ──
    public Task<ApiOutcome<T>> SendAsync<T>(HttpMethod method, string path, object? body = null, CancellationToken ct = default) =>
        SendCoreAsync(
            () =>
            {
                var request = new HttpRequestMessage(method, path);
                // With no body the request goes without content, so DELETE and bodiless POSTs send
                // nothing.
                if (body is not null) request.Content = JsonContent.Create(body, options: Json);
                return request;
            },
            DefaultTimeout,
            ct,
            (response, token) => UnwrapAsync<T>(response, token));

    /// PUT/POST/DELETE — başarı mesajıyla birlikte bool döndürür.
    public async Task<ApiOutcome<bool>> SendActionAsync(HttpMethod method, string path, object? body = null, CancellationToken ct = default)
    {
        // The data part is ignored; only success and the server message are kept.
        var result = await SendAsync<JsonElement?>(method, path, body, ct);
        return result.IsSuccess
            ? ApiOutcome<bool>.Ok(true, result.Message)
            : ApiOutcome<bool>.FailFrom<JsonElement?>(result);
    }

    /// Çok parçalı gönderim (dosya yükleme) — UploadTimeout kullanır; fill() her denemede taze bir
    /// <see cref="MultipartFormDataContent"/> üretir (HttpContent tek kullanımlık).
    public Task<ApiOutcome<T>> SendMultipartAsync<T>(HttpMethod method, string path, Action<MultipartFormDataContent> fill, CancellationToken ct = default) =>
        SendCoreAsync(
            () =>
            {
                var content = new MultipartFormDataContent();
                // fill runs on every build call, so it must add fresh content each time rather
                // than reuse parts.
                fill(content);
                return new HttpRequestMessage(method, path) { Content = content };
            },
            UploadTimeout,
            ct,
            (response, token) => UnwrapAsync<T>(response, token));

    /// İç/arka-uç ikili dosya indirme (sunucu <c>File(...)</c> ile döndürdüğü raporlar). Ham bayt + MIME
    /// + dosya adıyla döner; caller aynı ekranın önizleme/komut yollarına bağlar.
    public async Task<ApiOutcome<DownloadedFile>> DownloadAsync(string path, CancellationToken ct = default) =>
        await SendCoreAsync(
            () => new HttpRequestMessage(HttpMethod.Get, path),
            UploadTimeout,
            ct,
            async (response, token) =>
            {
                // The whole file is buffered in memory before returning.
                var bytes = await response.Content.ReadAsByteArrayAsync(token);
                var contentType = response.Content.Headers.ContentType?.MediaType ?? "application/octet-stream";
                // FileNameStar is preferred because it carries encoded, non-ASCII names; the plain
                // name is the fallback and surrounding quotes are stripped.
                var fileName = (response.Content.Headers.ContentDisposition?.FileNameStar
                               ?? response.Content.Headers.ContentDisposition?.FileName)?.Trim('"');
                return ApiOutcome<DownloadedFile>.Ok(new DownloadedFile(bytes, contentType, fileName));
            });

    /// Çok parçalı gövde için küçük yardımcı.
    public static StringContent TextPart(string value) => new(value ?? "", Encoding.UTF8);

    private async Task<ApiOutcome<T>> SendCoreAsync<T>(
        Func<HttpRequestMessage> build,
        TimeSpan timeout,
        CancellationToken ct,
        Func<HttpResponseMessage, CancellationToken, Task<ApiOutcome<T>>> onSuccess)
    {
        // Read once into a local so the check and the message come from the same value of the
        // volatile field.
        var requiredMessage = _updateRequiredMessage;
        if (requiredMessage is not null)
            return ApiOutcome<T>.Fail(requiredMessage, 426, UpdateRequiredCode);

        // The linked source merges the caller's token with the timeout; the catches below use the
        // caller's token to tell which fired.
        using var source = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // Example: a GET with no caller cancel is cut after 20 s and returns the Turkish timeout
        // message instead of throwing.
        source.CancelAfter(timeout);

        try
        {
            using var request = build();
            // The token is read for each request, so a token set after login applies to the very
            // next call.
            var token = Tokens?.Token;
            if (token is not null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            // Headers-only completion lets the success handler stream the body under the same
            // timeout token.
            using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, source.Token);
            if (response.IsSuccessStatusCode)
                return await onSuccess(response, source.Token);

            // 5xx kritik (sunucu hata verdi); 401/403 yetki sorunları — ikisi de logla (401 reconnect-loop'unu teşhis edebilelim)
            if ((int)response.StatusCode >= 500 || response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
                LogRequestFailure(request, $"HTTP {(int)response.StatusCode}");

            // An unreadable error body becomes null and falls back to the status-based message.
            var text = await ReadBodyAsync(response, source.Token);
            var (message, errorCode) = ParseError(response.StatusCode, text);
            if (response.StatusCode == HttpStatusCode.UpgradeRequired)
            {
                // After this, every later call on this client returns the same 426 failure without
                // touching the network.
                _updateRequiredMessage = message;
                // A missing or non-string "minimumVersion" is passed on as null.
                UpdateRequiredSignal.Raise(ParseMinimumVersion(text));
                return ApiOutcome<T>.Fail(message, (int)response.StatusCode, UpdateRequiredCode);
            }
            return ApiOutcome<T>.Fail(message, (int)response.StatusCode, errorCode);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // A cancel that came from the caller is rethrown so the caller sees its own
            // cancellation, not a timeout message.
            throw;
        }
        catch (OperationCanceledException)
        {
            // Only the timeout reaches here, since caller cancels were caught above.
            AppLog.Warning("İstek zaman aşımına uğradı.", "api");
            return ApiOutcome<T>.Fail("İstek zaman aşımına uğradı. Lütfen tekrar deneyin.");
        }
        catch (HttpRequestException ex)
        {
            AppLog.Warning($"API'ye ulaşılamadı: {ex.GetType().Name}", "api");
            return ApiOutcome<T>.Fail($"Yerel API'ye ulaşılamadı ({BaseAddress}). API'nin çalıştığından emin olun.");
        }
        catch (JsonException ex)
        {
            AppLog.Warning("Sunucu yanıtı çözümlenemedi.", "api", ex);
            return ApiOutcome<T>.Fail("Sunucudan beklenmeyen bir yanıt alındı.");
        }
    }

    private static string? ParseMinimumVersion(string? body)
    {
        if (string.IsNullOrWhiteSpace(body)) return null;
        try
        {
            using var doc = JsonDocument.Parse(body);
            return doc.RootElement.ValueKind == JsonValueKind.Object &&
                   doc.RootElement.TryGetProperty("minimumVersion", out var value) &&
                   value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// HTTP hata kaydı — desktop-logs gönderimi hariç; yolun sorgu kısmı loga yazılmaz.
    private static void LogRequestFailure(HttpRequestMessage request, string status)
    {
        // Only the path is logged, so query values such as IDs or search text never reach the log.
        var path = request.RequestUri?.IsAbsoluteUri == true
            ? request.RequestUri.AbsolutePath
            : (request.RequestUri?.OriginalString ?? "").Split('?')[0];
        if (path.Contains("desktop-logs", StringComparison.OrdinalIgnoreCase)) return; // log'un kendisi log'lanmasın
        AppLog.Warning($"İstek başarısız: {request.Method} {path} → {status}", "api");
    }

    private static async Task<ApiOutcome<T>> UnwrapAsync<T>(HttpResponseMessage response, CancellationToken ct)
    {
        var text = await response.Content.ReadAsStringAsync(ct);
        // An empty 2xx body counts as success with default data, which is the case for 204
        // replies.
        if (string.IsNullOrWhiteSpace(text)) return ApiOutcome<T>.Ok(default);

        // A non-JSON 2xx body throws JsonException here, which SendCoreAsync turns into a
        // "beklenmeyen yanıt" failure.
        using var doc = JsonDocument.Parse(text);
        var root = doc.RootElement;

        if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("success", out var successEl))
        {
            var message = root.TryGetProperty("message", out var msgEl) && msgEl.ValueKind == JsonValueKind.String
                ? msgEl.GetString()
                : null;

            // Only a literal false counts as failure; a missing or non-boolean "success" value is
            // treated as success.
            if (successEl.ValueKind == JsonValueKind.False)
                return ApiOutcome<T>.Fail(message ?? "İşlem tamamlanamadı.");

            if (root.TryGetProperty("data", out var dataEl) && dataEl.ValueKind != JsonValueKind.Null)
                return ApiOutcome<T>.Ok(dataEl.Deserialize<T>(Json), message);

            return ApiOutcome<T>.Ok(default, message);
        }

        // A body with no success envelope is read directly as T.
        return ApiOutcome<T>.Ok(root.Deserialize<T>(Json));
    }

    private static async Task<string?> ReadBodyAsync(HttpResponseMessage response, CancellationToken ct)
    {
        // Errors from reading the body give null instead of replacing the HTTP status failure.
        try { return await response.Content.ReadAsStringAsync(ct); }
        catch (Exception ex) when (ex is IOException or InvalidOperationException or HttpRequestException) { return null; }
    }

    /// Sunucu hata zarfını (problem+json / validation) TÜRKÇE kullanıcı mesajına çevirir.
    private static (string message, string? errorCode) ParseError(HttpStatusCode statusCode, string? text)
    {
        string? errorCode = null;
        try
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                using var doc = JsonDocument.Parse(text);
                var root = doc.RootElement;

                if (root.ValueKind == JsonValueKind.Object)
                {
                    // Validation zarfı: { type, title, errors: { field: [mesaj...] } }
                    // — errors.code dizisinin ilk elemanı errorCode olarak döner.
                    if (root.TryGetProperty("errors", out var errors) &&
                        errors.ValueKind == JsonValueKind.Object
                        && errors.TryGetProperty("code", out var codeErrors) &&
                        codeErrors.ValueKind == JsonValueKind.Array &&
                        codeErrors.GetArrayLength() > 0 &&
                        codeErrors[0].ValueKind == JsonValueKind.String)
                        errorCode = codeErrors[0].GetString();

                    // 401 + başlıkta "anahtar" geçiyorsa dahili API anahtarı sorunu; geri kalanı
                    // sunucu sözleşmesiyle aynı biçimde parse ediliyor.
                    if (statusCode == HttpStatusCode.Unauthorized &&
                        root.TryGetProperty("title", out var titleEl) &&
                        titleEl.GetString()?.Contains("anahtar", StringComparison.OrdinalIgnoreCase) == true)
                        return ("Dahili API anahtarı geçersiz veya boş. Bağlantı ayarlarından anahtarı girin.", errorCode);

                    // Priority order: key-specific 401 title, then "message", then joined
                    // validation messages, then "title", then the status text.
                    if (root.TryGetProperty("message", out var msgEl) &&
                        msgEl.ValueKind == JsonValueKind.String &&
                        !string.IsNullOrWhiteSpace(msgEl.GetString()))
                        return (msgEl.GetString()!, errorCode);

                    // Validation zarfı: { errors: { field: ["mesaj", ...] } }
                    if (root.TryGetProperty("errors", out var validationErrors) &&
                        validationErrors.ValueKind == JsonValueKind.Object)
                    {
                        // Values that are not strings are skipped, as GetString would throw on them.
                        var parts = validationErrors.EnumerateObject()
                            .SelectMany(p => p.Value.ValueKind == JsonValueKind.Array ? p.Value.EnumerateArray() : Enumerable.Empty<JsonElement>())
                            .Where(v => v.ValueKind == JsonValueKind.String)
                            .Select(v => v.GetString())
                            .Where(v => !string.IsNullOrWhiteSpace(v))
                            .ToList();
                        if (parts.Count > 0)
                            return (string.Join(" ", parts), errorCode);
                    }

                    if (root.TryGetProperty("title", out var fallbackTitleEl) &&
                        fallbackTitleEl.ValueKind == JsonValueKind.String &&
                        !string.IsNullOrWhiteSpace(fallbackTitleEl.GetString()))
                        return (fallbackTitleEl.GetString()!, errorCode);
                }
            }
        }
        catch (JsonException)
        {
            // zarf değil — status tabanlı mesaja düş
        }

        // Example: 423 with an empty body gives "Hesabınız geçici olarak kilitlendi."; 418 gives
        // "İstek başarısız oldu (HTTP 418)."
        var message = (int)statusCode switch
        {
            401 => "Oturum süresi doldu veya yetkisiz istek. Lütfen yeniden giriş yapın.",
            404 => "Kayıt bulunamadı.",
            409 => "İşlem mevcut bir kayıtla çakışıyor.",
            400 or 422 => "İstek geçersiz. Girdiğiniz bilgileri kontrol edin.",
            423 => "Hesabınız geçici olarak kilitlendi.",
            429 => "Çok fazla deneme yapıldı. Lütfen biraz bekleyin.",
            >= 500 => "Sunucuda beklenmeyen bir hata oluştu.",
            _ => $"İstek başarısız oldu (HTTP {(int)statusCode}).",
        };
        return (message, errorCode);
    }

    public void Dispose() => _http.Dispose();
}

/// Connection-time JWT container — login yanıtı sonrası set edilir
/// (panel + Desktop tek token paylaşıyor). Thread-safe (single-field assignment, atomic CLR).
public sealed class AuthTokenStore
{
    private volatile string? _token;

    public string? Token => _token;
    public DateTimeOffset ExpiresAtUtc { get; private set; }

    /// Token ayarı — login success sonrası çağrılır; sonraki panel/Desktop istekleri bu değeri okur.
    public void Set(string token, DateTimeOffset expiresAtUtc)
    {
        // The expiry is written before the token; only the token field is volatile, so the two are
        // not read together atomically.
        ExpiresAtUtc = expiresAtUtc;
        _token = token;
    }
}
