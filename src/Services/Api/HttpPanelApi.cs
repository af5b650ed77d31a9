/*
 * Translates each panel operation into an HTTP call on the shared ApiClient and returns the result
 * as an ApiOutcome. Most calls go under a company path built from _companyId, so LoginAsync or
 * RestoreAsync must succeed before those calls target the right company. The client runs in one of
 * two auth modes. When it has a token store, the desktop token endpoints are used, and
 * RefreshTokenAsync keeps the stored token and any saved session current. Without one, a cookie
 * login endpoint is used. Multipart requests are built with the Text and AddFile helpers, and a
 * few methods reshape responses before returning them.
 */
using System.Net.Http;
using System.Text.Json;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;

namespace ObreNia.Desktop.Services.Api;

/// <summary>Mobil backend uçlarına bağlanan panel API'si.</summary>
public sealed class HttpPanelApi : IPanelApi, IDisposable
{
    /// <summary>
    /// Exposed through Client and disposed by Dispose, so this instance owns the client's lifetime.
    /// </summary>
    private readonly ApiClient _client;
    /// <summary>
    /// Set only after a successful LoginAsync or RestoreAsync. Every Company() path and the
    /// announcement recipientId read it, so calls made earlier use whatever value it already holds.
    /// </summary>
    private Guid _companyId;
    /// <summary>
    /// When true, RefreshTokenAsync writes each refreshed token back to the saved session.
    /// LoginAsync sets it from the remember flag, and RestoreAsync always sets it to true.
    /// </summary>
    private bool _remembered;
    /// <summary>
    /// Kept so a refreshed token can be saved together with the session it belongs to, since the
    /// refresh response's own session is not stored.
    /// </summary>
    private LoginSession? _session;

    public HttpPanelApi(ApiClient client) => _client = client;

    public bool IsDemo => false;
    public ApiClient Client => _client;
    public Guid CompanyId => _companyId;

    /// <summary>
    /// Appends a sub-path with a slash only when one is given. "" yields
    /// ".../courier-companies/{id}", and "photo" yields ".../courier-companies/{id}/photo". Query
    /// strings ride along inside the path, as in "orders?limit=50".
    /// </summary>
    private string Company(string path = "") =>
        $"api/internal/courier-companies/{_companyId}{(path.Length == 0 ? "" : "/" + path)}";

    /// <summary>
    /// Uses a fixed format with the invariant culture, so the current UI culture cannot change the
    /// digits or separators sent in query strings and form fields.
    /// </summary>
    private static string Date(DateOnly value) => value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// Turns a null value into an empty string, so optional text fields such as Email are still
    /// sent as a part, just empty.
    /// </summary>
    private static StringContent Text(string value) => ApiClient.TextPart(value ?? "");

    /// <summary>
    /// A missing or zero-length file adds no part at all, so the field is absent from the form
    /// rather than empty. A blank content type falls back to application/octet-stream.
    /// </summary>
    private static void AddFile(MultipartFormDataContent content, string field, UploadFile? file)
    {
        if (file is null || file.Bytes.Length == 0)
            return;
        var part = new ByteArrayContent(file.Bytes);
        part.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(
            string.IsNullOrWhiteSpace(file.ContentType) ? "application/octet-stream" : file.ContentType);
        content.Add(part, field, file.FileName);
    }

    /// <summary>Oturum açmadan çalışan şifre sıfırlama uçlarının yolu.</summary>
    private string ResetPath(string action) =>
        _client.UsesToken
            ? $"api/desktop/v1/auth/password-reset/{action}"
            : $"api/internal/auth/courier-companies/password-reset/{action}";

    /// <summary>
    /// The three reset calls share ResetPath, so they go either all to token endpoints or all to
    /// cookie endpoints. None of them uses the company id, so they work before login.
    /// </summary>
    public Task<ApiOutcome<int>> RequestPasswordResetAsync(string phone, CancellationToken ct = default)
        => _client.SendAsync<int>(HttpMethod.Post, ResetPath("request"), new { phone }, ct);

    public Task<ApiOutcome<PasswordResetToken>> VerifyPasswordResetAsync(string phone, string code,
        CancellationToken ct = default)
        => _client.SendAsync<PasswordResetToken>(HttpMethod.Post, ResetPath("verify"),
            new { phone, code }, ct);

    public Task<ApiOutcome<bool>> ResetPasswordAsync(string phone, string resetToken, string newPassword,
        string confirmPassword, CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Post, ResetPath("reset"),
            new { phone, resetToken, newPassword, confirmPassword }, ct);

    /// <summary>
    /// In cookie mode there is nothing to refresh, so it reports success without sending a request.
    /// Otherwise the new token and expiry replace the stored ones. If the session is remembered,
    /// the saved copy is rewritten so a later restore starts from the newest token. On failure the
    /// old token stays in the store.
    /// </summary>
    public async Task<ApiOutcome<bool>> RefreshTokenAsync(CancellationToken ct = default)
    {
        if (_client.Tokens is null)
            return ApiOutcome<bool>.Ok(true);
        var refreshed = await _client.SendAsync<DesktopLogin>(HttpMethod.Post,
            "api/desktop/v1/auth/refresh", new { }, ct);
        if (!refreshed.IsSuccess || refreshed.Value is null)
            return ApiOutcome<bool>.Fail(refreshed.Error ?? "Oturum yenilenemedi.");
        _client.Tokens.Set(refreshed.Value.Token, refreshed.Value.ExpiresAtUtc);
        if (_remembered && _session is not null)
            SavedSession.Save(refreshed.Value.Token, refreshed.Value.ExpiresAtUtc, _session);
        return ApiOutcome<bool>.Ok(true);
    }

    /// <summary>
    /// Fails at once in cookie mode or when the saved session has no company id. Otherwise it
    /// installs the saved token, company, session and remembered flag before refreshing. The
    /// refresh therefore both checks the saved token and, on success, rewrites the saved copy. If
    /// the refresh fails, the method returns Fail but the fields stay as set here.
    /// </summary>
    public async Task<ApiOutcome<LoginSession>> RestoreAsync(SavedSession.Data saved,
        CancellationToken ct = default)
    {
        if (_client.Tokens is null || saved.Session.CourierCompanyId is not { } id)
            return ApiOutcome<LoginSession>.Fail("Kayıtlı oturum kullanılamadı.");
        _client.Tokens.Set(saved.Token, saved.ExpiresAtUtc);
        _companyId = id;
        _session = saved.Session;
        _remembered = true;
        var refreshed = await RefreshTokenAsync(ct);
        return refreshed.IsSuccess
            ? ApiOutcome<LoginSession>.Ok(saved.Session)
            : ApiOutcome<LoginSession>.Fail(refreshed.Error ?? "Oturum yenilenemedi.");
    }

    /// <summary>
    /// Forwards with remember set to false. In token mode this also clears any previously saved
    /// session.
    /// </summary>
    public Task<ApiOutcome<LoginSession>> LoginAsync(string phone, string password,
        CancellationToken ct = default) => LoginAsync(phone, password, false, ct);

    /// <summary>
    /// Token mode posts to the desktop endpoint, stores the token and either saves or clears the
    /// persisted session. Cookie mode posts to the internal endpoint and returns the session
    /// directly. Both paths then go through the same company-id check below.
    /// </summary>
    public async Task<ApiOutcome<LoginSession>> LoginAsync(string phone, string password, bool remember,
        CancellationToken ct = default)
    {
        ApiOutcome<LoginSession> outcome;
        if (_client.Tokens is not null)
        {
            var login = await _client.SendAsync<DesktopLogin>(HttpMethod.Post, "api/desktop/v1/auth/login",
                new { phone, password, rememberMe = remember }, ct);
            if (!login.IsSuccess || login.Value is null)
                return ApiOutcome<LoginSession>.Fail(login.Error ?? "Giriş yapılamadı.");
            _client.Tokens.Set(login.Value.Token, login.Value.ExpiresAtUtc);
            _session = login.Value.Session;
            // Remembering is honoured only where SavedSession reports support. Otherwise the flag
            // stays false and the else branch clears any stored session.
            _remembered = remember && SavedSession.IsSupported;
            if (_remembered)
                SavedSession.Save(login.Value.Token, login.Value.ExpiresAtUtc, login.Value.Session);
            else
                SavedSession.Clear();
            // The token-mode result is rewrapped with the server message so the shared checks
            // below treat both modes alike.
            outcome = ApiOutcome<LoginSession>.Ok(login.Value.Session, login.Message);
        }
        else
        {
            // Token deposu yoksa çerezli giriş ucu kullanılır.
            outcome = await _client.SendAsync<LoginSession>(HttpMethod.Post,
                "api/internal/auth/courier-companies", new { phone, password }, ct);
        }
        // This check runs in both modes. In token mode the token has already been stored and the
        // session saved or cleared by this point.
        if (!outcome.IsSuccess)
            return ApiOutcome<LoginSession>.Fail(outcome.Error ?? "Giriş yapılamadı.");
        // A successful login without a courier company id is reported as a failure, and _companyId
        // keeps its earlier value.
        if (outcome.Value?.CourierCompanyId is not { } companyId)
            return ApiOutcome<LoginSession>.Fail("Bu hesap bir kurye firması hesabı değil.");
        _companyId = companyId;
        return outcome;
    }

    public Task<ApiOutcome<CompanyDto>> GetCompanyAsync(CancellationToken ct = default)
        => _client.GetAsync<CompanyDto>(Company(), ct);

    public Task<ApiOutcome<string>> SetSupportPhoneAsync(string phone, CancellationToken ct = default)
        => _client.SendAsync<string>(HttpMethod.Put, Company("support-phone"), new { phone }, ct);

    /// <summary>
    /// Any download failure collapses into the same "no photo" message, and the client's own error
    /// text is dropped. On success the bytes are taken from the downloaded file.
    /// </summary>
    public async Task<ApiOutcome<byte[]>> GetPhotoAsync(CancellationToken ct = default)
    {
        var downloaded = await _client.DownloadAsync(Company("photo"), ct);
        return downloaded.IsSuccess
            ? ApiOutcome<byte[]>.Ok(downloaded.Value!.Bytes)
            : ApiOutcome<byte[]>.Fail("Fotoğraf yok.");
    }

    /// <summary>
    /// The bool response body is not used. Success is reported as true with the server message. An
    /// empty file makes AddFile add nothing, so the request then carries an empty form.
    /// </summary>
    public async Task<ApiOutcome<bool>> UploadPhotoAsync(UploadFile file, CancellationToken ct = default)
    {
        var result = await _client.SendMultipartAsync<bool>(HttpMethod.Post, Company("photo"),
            content => AddFile(content, "file", file), ct);
        return result.IsSuccess
            ? ApiOutcome<bool>.Ok(true, result.Message)
            : ApiOutcome<bool>.Fail(result.Error ?? "Fotoğraf yüklenemedi.");
    }

    /// <summary>
    /// Uses SendActionAsync with no body, so only success or failure comes back.
    /// </summary>
    public Task<ApiOutcome<bool>> RemovePhotoAsync(CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Delete, Company("photo"), ct: ct);

    // ---- Cüzdan ----

    public Task<ApiOutcome<CreditBalanceDto>> GetBalanceAsync(CancellationToken ct = default)
        => _client.GetAsync<CreditBalanceDto>(Company("wallet/balance"), ct);

    /// <summary>
    /// days is placed into the query string as given, with no range check here.
    /// </summary>
    public Task<ApiOutcome<RestaurantMetricsDto>> GetRestaurantMetricsAsync(int days,
        CancellationToken ct = default)
        => _client.GetAsync<RestaurantMetricsDto>(Company($"restaurants/metrics?days={days}"), ct);

    /// <summary>
    /// Reads a List and rewraps it, because ApiOutcome of List and ApiOutcome of IReadOnlyList are
    /// different types. On success the value is taken as non-null.
    /// </summary>
    public async Task<ApiOutcome<IReadOnlyList<CourierLocation>>> GetTrackingAsync(
        CancellationToken ct = default)
    {
        var result = await _client.GetAsync<List<CourierLocation>>(Company("tracking"), ct);
        return result.IsSuccess
            ? ApiOutcome<IReadOnlyList<CourierLocation>>.Ok(result.Value!)
            : ApiOutcome<IReadOnlyList<CourierLocation>>.Fail(result.Error ?? "Takip verisi alınamadı.");
    }

    // ---- Bildirimler ----

    public Task<ApiOutcome<List<NotificationDto>>> ListNotificationsAsync(CancellationToken ct = default)
        => _client.GetAsync<List<NotificationDto>>(Company("notifications"), ct);

    /// <summary>
    /// Returns the server's count as is. The list endpoint above is not consulted.
    /// </summary>
    public Task<ApiOutcome<int>> GetUnreadCountAsync(CancellationToken ct = default)
        => _client.GetAsync<int>(Company("notifications/unread-count"), ct);

    /// <summary>
    /// The endpoint returns a list and only its first item is kept. An empty list gives success
    /// with a null value, which callers must read as "nothing unread".
    /// </summary>
    public async Task<ApiOutcome<NotificationDto?>> GetLatestUnreadAsync(CancellationToken ct = default)
    {
        var result = await _client.GetAsync<List<NotificationDto>>(Company("notifications/latest-unread"), ct);
        return result.IsSuccess
            ? ApiOutcome<NotificationDto?>.Ok(result.Value!.FirstOrDefault())
            : ApiOutcome<NotificationDto?>.Fail(result.Error ?? "Bildirim alınamadı.");
    }

    /// <summary>
    /// Posts with no body to the company's mark-seen endpoint. It is separate from MarkSeenAsync,
    /// which marks announcements by id.
    /// </summary>
    public Task<ApiOutcome<bool>> MarkAllSeenAsync(CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Post, Company("notifications/mark-seen"), ct: ct);

    /// <summary>
    /// Lives outside the company path, so the company is passed as recipientId in the query. The
    /// kind value matches the one MarkSeenAsync sends in its body.
    /// </summary>
    public Task<ApiOutcome<List<AnnouncementDto>>> GetPendingAsync(CancellationToken ct = default)
        => _client.GetAsync<List<AnnouncementDto>>(
            $"api/internal/announcements/pending?kind=2&recipientId={_companyId}", ct);

    /// <summary>
    /// Sends the same kind and recipient pair as GetPendingAsync, plus the ids to mark, in a JSON
    /// body.
    /// </summary>
    public Task<ApiOutcome<bool>> MarkSeenAsync(IReadOnlyList<Guid> ids, CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Post, "api/internal/announcements/seen",
            new { kind = 2, recipientId = _companyId, ids }, ct);

    /// <summary>
    /// Announcement images are addressed by announcement id alone, outside the company path.
    /// </summary>
    public Task<ApiOutcome<DownloadedFile>> DownloadImageAsync(Guid id, CancellationToken ct = default)
        => _client.DownloadAsync($"api/internal/announcements/{id}/image", ct);

    /// <summary>
    /// The page size is fixed at 20 here, the same as in GetTopUpsAsync, so callers page by number
    /// only.
    /// </summary>
    public Task<ApiOutcome<PagedDto<AnnouncementListItemDto>>> ListAnnouncementsAsync(int page,
        CancellationToken ct = default)
        => _client.GetAsync<PagedDto<AnnouncementListItemDto>>(Company($"announcements?page={page}&pageSize=20"), ct);

    /// <summary>
    /// Title and body are trimmed, and allCouriers is sent as the lowercase literal "true" or
    /// "false". Courier ids are sent only when not targeting all couriers, joined by commas (two
    /// ids become "id1,id2"). An empty list then sends an empty string. The response is read as a
    /// nullable JsonElement so any body shape is accepted, and only success matters.
    /// </summary>
    public async Task<ApiOutcome<bool>> CreateAnnouncementAsync(string title, string body, bool allCouriers,
        IReadOnlyList<Guid> courierIds, UploadFile? image, CancellationToken ct = default)
    {
        // The lambda runs inside SendMultipartAsync, which supplies the form content it fills.
        var result = await _client.SendMultipartAsync<JsonElement?>(HttpMethod.Post, Company("announcements"),
            content =>
            {
                content.Add(Text(title.Trim()), "title");
                content.Add(Text(body.Trim()), "body");
                content.Add(Text(allCouriers ? "true" : "false"), "allCouriers");
                if (!allCouriers)
                    content.Add(Text(string.Join(",", courierIds)), "courierIds");
                AddFile(content, "image", image);
            }, ct);
        return result.IsSuccess
            ? ApiOutcome<bool>.Ok(true, result.Message)
            : ApiOutcome<bool>.Fail(result.Error ?? "Duyuru gönderilemedi.");
    }

    /// <summary>
    /// Location and activity lookups use fixed paths without the company id.
    /// </summary>
    public Task<ApiOutcome<List<LocationOptionDto>>> GetProvincesAsync(CancellationToken ct = default)
        => _client.GetAsync<List<LocationOptionDto>>("api/internal/locations/provinces", ct);

    /// <summary>
    /// The province id is placed into the path, and the districts below it are returned as options.
    /// </summary>
    public Task<ApiOutcome<List<LocationOptionDto>>> GetDistrictsAsync(int provinceId,
        CancellationToken ct = default)
        => _client.GetAsync<List<LocationOptionDto>>($"api/internal/locations/provinces/{provinceId}/districts", ct);

    /// <summary>
    /// Same pattern one level down: districts to localities.
    /// </summary>
    public Task<ApiOutcome<List<LocationOptionDto>>> GetLocalitiesAsync(int districtId,
        CancellationToken ct = default)
        => _client.GetAsync<List<LocationOptionDto>>($"api/internal/locations/districts/{districtId}/localities", ct);

    public Task<ApiOutcome<List<ActivityOptionDto>>> GetActivitiesAsync(CancellationToken ct = default)
        => _client.GetAsync<List<ActivityOptionDto>>("api/applications/reference/activities", ct);

    /// <summary>
    /// Disposes the injected ApiClient as well, so neither this object nor the Client property
    /// should be used afterwards.
    /// </summary>
    public void Dispose() => _client.Dispose();

    // ---- Kuryeler ----

    public async Task<ApiOutcome<List<CourierDto>>> ListCouriersAsync(CancellationToken ct = default)
    {
        // Filtered on the client side: rows flagged IsDeleted or carrying the Deleted status are
        // dropped. A failed outcome is returned unchanged.
        var result = await _client.GetAsync<List<CourierDto>>(Company("couriers"), ct);
        return result.IsSuccess
            ? ApiOutcome<List<CourierDto>>.Ok(result.Value!.Where(x => !x.IsDeleted && x.Status != (int)CourierStatus.Deleted).ToList())
            : result;
    }

    public Task<ApiOutcome<List<CourierSalaryPlanDto>>> ListSalaryPlansAsync(CancellationToken ct = default)
        => _client.GetAsync<List<CourierSalaryPlanDto>>(Company("couriers/salary-plans"), ct);

    /// <summary>
    /// A null period is serialised as JSON null. The server's int result is returned as is.
    /// </summary>
    public Task<ApiOutcome<int>> SetSalaryPlansAsync(IReadOnlyList<Guid> courierIds, int? period, decimal amount,
        CancellationToken ct = default)
        => _client.SendAsync<int>(HttpMethod.Post, Company("couriers/salary-plans"),
            new { courierIds, period, amount }, ct);

    /// <summary>
    /// Takes a courier id. Its namesake further down takes a date range and hits a report endpoint
    /// instead.
    /// </summary>
    public Task<ApiOutcome<CourierDetailDto>> GetCourierDetailAsync(Guid id, CancellationToken ct = default)
        => _client.GetAsync<CourierDetailDto>(Company($"couriers/{id}/detail"), ct);

    /// <summary>
    /// Create and update share FillCourier. Only update passes an id, which adds the Id field and
    /// targets the courier's own path with PUT.
    /// </summary>
    public Task<ApiOutcome<Guid>> CreateCourierAsync(CourierForm form, CancellationToken ct = default)
        => _client.SendMultipartAsync<Guid>(HttpMethod.Post, Company("couriers"), content
            => FillCourier(content, form, null), ct);

    public Task<ApiOutcome<Guid>> UpdateCourierAsync(Guid id, CourierForm form, CancellationToken ct = default)
        => _client.SendMultipartAsync<Guid>(HttpMethod.Put, Company($"couriers/{id}"), content
            => FillCourier(content, form, id), ct);

    /// <summary>
    /// Text fields use PascalCase names and file fields use camelCase names. Optional value-type
    /// fields are left out when null, while null strings go through Text and are sent empty. Only
    /// the names, email and licence number are trimmed. Phone, Tckn and Iban are sent exactly as
    /// entered.
    /// </summary>
    private static void FillCourier(MultipartFormDataContent content, CourierForm form, Guid? id)
    {
        if (id is { } editingId)
            content.Add(Text(editingId.ToString()), "Id");
        content.Add(Text(form.FirstName.Trim()), "FirstName");
        content.Add(Text(form.LastName.Trim()), "LastName");
        content.Add(Text(form.Email?.Trim()), "Email");
        content.Add(Text(form.Phone), "Phone");
        if (form.VehicleType is { } vehicle)
            content.Add(Text(vehicle.ToString()), "VehicleType");
        if (form.BloodGroup is { } blood)
            content.Add(Text(blood.ToString()), "BloodGroup");
        content.Add(Text(form.Tckn), "Tckn");
        content.Add(Text(form.Iban), "Iban");
        if (form.ExperienceYears is { } years)
            content.Add(Text(years.ToString()), "ExperienceYears");
        content.Add(Text(form.DriverLicenseNumber?.Trim()), "DriverLicenseNumber");
        if (form.DriverLicenseExpiresOn is { } expiresOn)
            content.Add(Text(Date(expiresOn)), "DriverLicenseExpiresOn");
        // Each licence class gets an indexed field name. Two classes produce
        // DriverLicenseClasses[0] and DriverLicenseClasses[1], and an empty list adds nothing.
        for (var i = 0; i < form.DriverLicenseClasses.Count; i++)
            content.Add(Text(form.DriverLicenseClasses[i]), $"DriverLicenseClasses[{i}]");
        // Each document is optional. A missing or empty one is left out of the form entirely by
        // AddFile.
        AddFile(content, "driverLicenseFront", form.DriverLicenseFront);
        AddFile(content, "driverLicenseBack", form.DriverLicenseBack);
        AddFile(content, "criminalRecord", form.CriminalRecord);
        AddFile(content, "photo", form.Photo);
    }

    /// <summary>
    /// Turning a courier off sends the Ready status rather than Deleted. Deletion has its own call,
    /// DeleteCourierAsync.
    /// </summary>
    public Task<ApiOutcome<bool>> SetCourierActiveAsync(Guid id, bool active, CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Post, Company($"couriers/{id}/status"),
            new { status = active ? (int)CourierStatus.Active : (int)CourierStatus.Ready }, ct);

    // ---- İşletmeler ----

    public Task<ApiOutcome<bool>> SetRestaurantActiveAsync(Guid id, bool active, CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Post, Company($"restaurants/{id}/status"),
            new { status = active ? 4 : 2 }, ct);

    /// <summary>
    /// Sends the flag under the name allowOwnCourier with PUT.
    /// </summary>
    public Task<ApiOutcome<bool>> SetRestaurantOwnCourierAsync(Guid id, bool allowed,
        CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Put, Company($"restaurants/{id}/own-courier"),
            new { allowOwnCourier = allowed }, ct);

    /// <summary>
    /// A DELETE on the courier path. ListCouriersAsync later hides couriers marked deleted.
    /// </summary>
    public Task<ApiOutcome<bool>> DeleteCourierAsync(Guid id, CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Delete, Company($"couriers/{id}"), ct: ct);

    /// <summary>
    /// kind is placed into the path as given, so the caller must pass a value the endpoint
    /// recognises.
    /// </summary>
    public Task<ApiOutcome<DownloadedFile>> DownloadDocumentAsync(Guid id, string kind, CancellationToken ct = default)
        => _client.DownloadAsync(Company($"couriers/{id}/documents/{kind}"), ct);

    public Task<ApiOutcome<List<CompanyRestaurantDto>>> ListRestaurantsAsync(CancellationToken ct = default)
        => _client.GetAsync<List<CompanyRestaurantDto>>(Company("restaurants"), ct);

    public Task<ApiOutcome<RestaurantEditDto>> GetRestaurantEditAsync(Guid id, CancellationToken ct = default)
        => _client.GetAsync<RestaurantEditDto>(Company($"restaurants/{id}"), ct);

    /// <summary>
    /// Create posts to the collection. Update sends the same request type with PUT to the path
    /// built from request.Id.
    /// </summary>
    public Task<ApiOutcome<Guid>> CreateRestaurantAsync(RestaurantRequest request, CancellationToken ct = default)
        => _client.SendAsync<Guid>(HttpMethod.Post, Company("restaurants"), request, ct);

    public Task<ApiOutcome<Guid>> UpdateRestaurantAsync(RestaurantRequest request, CancellationToken ct = default)
        => _client.SendAsync<Guid>(HttpMethod.Put, Company($"restaurants/{request.Id}"), request, ct);

    /// <summary>
    /// Reads the restaurant's overdraft settings. SetOverdraftAsync below writes the limit and
    /// free-service flag with POST.
    /// </summary>
    public Task<ApiOutcome<OverdraftDto>> GetOverdraftAsync(Guid id, CancellationToken ct = default)
        => _client.GetAsync<OverdraftDto>(Company($"restaurants/{id}/overdraft"), ct);

    /// <summary>
    /// A null amount is sent as JSON null. The returned value is the fee the server reports, which
    /// may also be null.
    /// </summary>
    public Task<ApiOutcome<decimal?>> SetRestaurantFeeAsync(Guid id, decimal? amount, CancellationToken ct = default)
        => _client.SendAsync<decimal?>(HttpMethod.Put, Company($"restaurants/{id}/company-fee"),
            new { amount }, ct);

    public Task<ApiOutcome<bool>> SetOverdraftAsync(Guid id, decimal limit, bool freeService,
        CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Post, Company($"restaurants/{id}/overdraft"),
            new { limit, freeService }, ct);

    public Task<ApiOutcome<bool>> SetAutoDispatchAsync(Guid id, bool enabled, CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Put, Company($"restaurants/{id}/auto-dispatch"),
            new { enabled }, ct);

    /// <summary>
    /// One request switches auto-dispatch for every restaurant of the company. The per-restaurant
    /// variant above targets a single id.
    /// </summary>
    public Task<ApiOutcome<bool>> SetAllAutoDispatchAsync(bool enabled, CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Put, Company("restaurants/auto-dispatch"),
            new { enabled }, ct);

    public Task<ApiOutcome<DownloadedFile>> DownloadLogoAsync(Guid id, CancellationToken ct = default)
        => _client.DownloadAsync(Company($"restaurants/{id}/logo"), ct);

    // ---- Siparişler ----

    public Task<ApiOutcome<List<OrderListItemDto>>> ListOrdersAsync(DateOnly? from, DateOnly? to,
        int limit, CancellationToken ct = default)
    {
        // limit is always sent. from and to are added only when given, so limit 50 with only a
        // start date yields "orders?limit=50&from=...".
        var query = new List<string> { $"limit={limit}" };
        if (from is { } start)
            query.Add($"from={Date(start)}");
        if (to is { } end)
            query.Add($"to={Date(end)}");
        return _client.GetAsync<List<OrderListItemDto>>(Company("orders?" + string.Join("&", query)), ct);
    }

    /// <summary>
    /// Lists overdue orders. The reassign calls below move orders to another courier.
    /// </summary>
    public Task<ApiOutcome<List<OverdueOrderDto>>> GetOverdueAsync(CancellationToken ct = default)
        => _client.GetAsync<List<OverdueOrderDto>>(Company("orders/overdue"), ct);

    /// <summary>
    /// allowOverCapacity defaults to false, so the server's capacity limit applies unless the
    /// caller opts out.
    /// </summary>
    public Task<ApiOutcome<bool>> ReassignAsync(Guid orderId, Guid courierId,
        bool allowOverCapacity = false, CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Post, Company($"orders/{orderId}/reassign"),
            new { courierId, allowOverCapacity }, ct);

    /// <summary>
    /// Moves several orders to one courier in a single request, with the same capacity flag as
    /// ReassignAsync.
    /// </summary>
    public Task<ApiOutcome<bool>> ReassignManyAsync(Guid courierId, IReadOnlyList<Guid> orderIds,
        bool allowOverCapacity = false, CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Post, Company("orders/reassign-many"),
            new { courierId, orderIds, allowOverCapacity }, ct);

    /// <summary>
    /// Besides the capacity flag it sends force. Both default to false.
    /// </summary>
    public Task<ApiOutcome<bool>> CreateMultiOrderAsync(Guid courierId, IReadOnlyList<Guid> orderIds,
        bool force = false, bool allowOverCapacity = false, CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Post, Company("orders/multi"),
            new { orderIds, courierId, force, allowOverCapacity }, ct);

    /// <summary>
    /// Groups orders without naming a courier. DissolveOrderGroupAsync undoes a group by its id.
    /// </summary>
    public Task<ApiOutcome<bool>> CreateOrderGroupAsync(IReadOnlyList<Guid> orderIds, CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Post, Company("orders/groups"), new { orderIds }, ct);

    public Task<ApiOutcome<bool>> DissolveOrderGroupAsync(Guid groupId, CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Post, Company($"orders/groups/{groupId}/dissolve"), ct: ct);

    public Task<ApiOutcome<bool>> MarkPreparedAsync(Guid orderId, CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Post, Company($"orders/{orderId}/mark-prepared"), ct: ct);

    /// <summary>
    /// The reason id is sent under the name cancelReasonId.
    /// </summary>
    public Task<ApiOutcome<bool>> CancelOrderAsync(Guid orderId, int reasonId, CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Post, Company($"orders/{orderId}/cancel"),
            new { cancelReasonId = reasonId }, ct);

    /// <summary>
    /// step is sent as a string as given, so its accepted values are decided by the server.
    /// </summary>
    public Task<ApiOutcome<bool>> AdvanceAsync(Guid orderId, string step, CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Post, Company($"orders/{orderId}/advance"),
            new { step }, ct);

    /// <summary>
    /// Delivers several orders in one request, with the ids in the body.
    /// </summary>
    public Task<ApiOutcome<bool>> DeliverManyAsync(IReadOnlyList<Guid> orderIds, CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Post, Company("orders/deliver-many"),
            new { orderIds }, ct);

    // ---- Bölgeler / Kilometre ----

    public Task<ApiOutcome<List<RegionPricingDto>>> GetRegionsAsync(CancellationToken ct = default)
        => _client.GetAsync<List<RegionPricingDto>>(Company("regions/pricing"), ct);

    /// <summary>
    /// Reads capacity with SendAsync using GET and a null body, then unwraps MaxActivePackages into
    /// a plain int. FailFrom passes the failure on.
    /// </summary>
    public async Task<ApiOutcome<int>> GetCapacityAsync(CancellationToken ct = default)
    {
        var result = await _client.SendAsync<CourierCapacityDto>(HttpMethod.Get,
            Company("settings/capacity"), null, ct);
        return result.IsSuccess
            ? ApiOutcome<int>.Ok(result.Value!.MaxActivePackages)
            : ApiOutcome<int>.FailFrom(result);
    }

    /// <summary>
    /// If the response carries no body, the requested value is echoed back as the result.
    /// </summary>
    public async Task<ApiOutcome<int>> SetCapacityAsync(int maxActivePackages, CancellationToken ct = default)
    {
        var result = await _client.SendAsync<CourierCapacityDto>(HttpMethod.Put,
            Company("settings/capacity"), new CourierCapacityDto(maxActivePackages), ct);
        return result.IsSuccess
            ? ApiOutcome<int>.Ok(result.Value?.MaxActivePackages ?? maxActivePackages, result.Message)
            : ApiOutcome<int>.FailFrom(result);
    }

    public Task<ApiOutcome<RegionDto>> AddRegionAsync(string province, string district, CancellationToken ct = default)
        => _client.SendAsync<RegionDto>(HttpMethod.Post, Company("regions"),
            new { province, district }, ct);

    /// <summary>
    /// Adding and setting neighbourhoods send the same body. They differ only in the HTTP method,
    /// POST here and PUT below.
    /// </summary>
    public Task<ApiOutcome<int>> AddRegionNeighborhoodsAsync(string province, string district,
        IReadOnlyList<string> neighborhoods, CancellationToken ct = default)
        => _client.SendAsync<int>(HttpMethod.Post, Company("regions/neighborhoods"),
            new { province, district, neighborhoods }, ct);

    public Task<ApiOutcome<int>> SetRegionNeighborhoodsAsync(string province, string district,
        IReadOnlyList<string> neighborhoods, CancellationToken ct = default)
        => _client.SendAsync<int>(HttpMethod.Put, Company("regions/neighborhoods"),
            new { province, district, neighborhoods }, ct);

    /// <summary>
    /// Unlike the other removals, this parses a bool from the response through SendAsync.
    /// </summary>
    public Task<ApiOutcome<bool>> RemoveRegionAsync(Guid regionId, CancellationToken ct = default)
        => _client.SendAsync<bool>(HttpMethod.Delete, Company($"regions/{regionId}"), null, ct);

    /// <summary>
    /// baseFeeAmount defaults to 0 and restaurantFeeAmount to null. Omitted arguments are therefore
    /// still sent with these values.
    /// </summary>
    public Task<ApiOutcome<bool>> SetRuleAsync(Guid regionId, int? pricingModel, decimal feeAmount,
        int kilometerPricing, IReadOnlyList<PricingTierDto> tiers, decimal baseFeeAmount = 0,
        decimal? restaurantFeeAmount = null, CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Put, Company($"regions/{regionId}/pricing"),
            new
            {
                pricingModel,
                feeAmount, kilometerPricing, tiers, baseFeeAmount, restaurantFeeAmount,
            }, ct);

    /// <summary>
    /// closed is sent with PUT for a single region.
    /// </summary>
    public Task<ApiOutcome<bool>> SetOrderIntakeAsync(Guid regionId, bool closed, CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Put, Company($"regions/{regionId}/order-intake"),
            new { closed }, ct);

    /// <summary>
    /// Reads the company-wide bad-weather state. Per-region surcharges are set separately below.
    /// </summary>
    public Task<ApiOutcome<BadWeatherStateDto>> GetBadWeatherStateAsync(CancellationToken ct = default)
        => _client.GetAsync<BadWeatherStateDto>(Company("bad-weather"), ct);

    /// <summary>
    /// The surcharge is set per region with PUT.
    /// </summary>
    public Task<ApiOutcome<bool>> SetSurchargeAsync(Guid regionId, decimal surcharge,
        CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Put, Company($"regions/{regionId}/bad-weather-surcharge"),
            new { surcharge }, ct);

    /// <summary>
    /// Activation and deactivation are separate body-less POSTs rather than one flag.
    /// </summary>
    public Task<ApiOutcome<bool>> ActivateBadWeatherAsync(CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Post, Company("bad-weather/activate"), ct: ct);

    public Task<ApiOutcome<bool>> DeactivateBadWeatherAsync(CancellationToken ct = default)
        => _client.SendActionAsync(HttpMethod.Post, Company("bad-weather/deactivate"), ct: ct);

    // ---- Kredi satın alma ----

    public Task<ApiOutcome<List<BankAccountDto>>> GetBankAccountsAsync(CancellationToken ct = default)
        => _client.GetAsync<List<BankAccountDto>>(Company("wallet/accounts"), ct);

    /// <summary>
    /// Uses the same fixed page size of 20 as the announcement list.
    /// </summary>
    public Task<ApiOutcome<PagedDto<TopUpDto>>> GetTopUpsAsync(int page, CancellationToken ct = default)
        => _client.GetAsync<PagedDto<TopUpDto>>(Company($"wallet/topups?page={page}&pageSize=20"), ct);

    public Task<ApiOutcome<TopUpDto>> GetTopUpAsync(Guid id, CancellationToken ct = default)
        => _client.GetAsync<TopUpDto>(Company($"wallet/topups/{id}"), ct);

    /// <summary>
    /// Creates a top-up for a credit count against a chosen bank account and returns it.
    /// </summary>
    public Task<ApiOutcome<TopUpDto>> CreateTopUpAsync(int creditCount, Guid bankAccountId, CancellationToken ct = default)
        => _client.SendAsync<TopUpDto>(HttpMethod.Post, Company("wallet/topups"),
            new { creditCount, bankAccountId }, ct);

    /// <summary>
    /// Only SenderName is trimmed. The date goes through the invariant Date format, the time and
    /// note fields are sent as given, and a missing receipt is left out of the form.
    /// </summary>
    public Task<ApiOutcome<TopUpDto>> NotifyTransferAsync(Guid id, TransferNotifyForm form,
        CancellationToken ct = default)
        => _client.SendMultipartAsync<TopUpDto>(HttpMethod.Post, Company($"wallet/topups/{id}/notify"), content =>
        {
            content.Add(Text(form.SenderName.Trim()), "SenderName");
            content.Add(Text(Date(form.TransferDate)), "TransferDate");
            content.Add(Text(form.TransferTime), "TransferTime");
            content.Add(Text(form.UserNote), "UserNote");
            content.Add(Text(form.BankTransactionRef), "BankTransactionRef");
            AddFile(content, "receipt", form.Receipt);
        }, ct);

    /// <summary>
    /// Posts with a null body and returns the top-up as the server reports it after cancelling.
    /// </summary>
    public Task<ApiOutcome<TopUpDto>> CancelTopUpAsync(Guid id, CancellationToken ct = default)
        => _client.SendAsync<TopUpDto>(HttpMethod.Post, Company($"wallet/topups/{id}/cancel"),
            null, ct);

    /// <summary>
    /// Downloads the receipt attached to a top-up, by the top-up's id.
    /// </summary>
    public Task<ApiOutcome<DownloadedFile>> DownloadReceiptAsync(Guid id, CancellationToken ct = default)
        => _client.DownloadAsync(Company($"wallet/topups/{id}/receipt"), ct);

    // ---- Raporlar ----

    public Task<ApiOutcome<List<CourierReportDto>>> GetCouriersAsync(DateOnly from, DateOnly to,
        CancellationToken ct = default)
        => _client.GetAsync<List<CourierReportDto>>(
            Company($"reports/couriers?from={Date(from)}&to={Date(to)}"), ct);

    /// <summary>
    /// Both ends of the range are required and formatted with Date, the same as the other report
    /// calls.
    /// </summary>
    public Task<ApiOutcome<List<RestaurantReportDto>>> GetRestaurantsAsync(DateOnly from, DateOnly to,
        CancellationToken ct = default)
        => _client.GetAsync<List<RestaurantReportDto>>(
            Company($"reports/restaurants?from={Date(from)}&to={Date(to)}"), ct);

    /// <summary>
    /// Overload of GetCourierDetailAsync keyed by a date range. It returns a list of report rows
    /// rather than a single courier's detail.
    /// </summary>
    public Task<ApiOutcome<List<CourierDetailReportDto>>> GetCourierDetailAsync(DateOnly from, DateOnly to,
        CancellationToken ct = default)
        => _client.GetAsync<List<CourierDetailReportDto>>(
            Company($"reports/couriers/detail?from={Date(from)}&to={Date(to)}"), ct);

    /// <summary>
    /// Lists bad-weather periods. Their ids feed GetBadWeatherCouriersAsync.
    /// </summary>
    public Task<ApiOutcome<List<BadWeatherPeriodDto>>> GetBadWeatherReportAsync(CancellationToken ct = default)
        => _client.GetAsync<List<BadWeatherPeriodDto>>(Company("reports/bad-weather"), ct);

    /// <summary>
    /// The period id comes from GetBadWeatherReportAsync.
    /// </summary>
    public Task<ApiOutcome<List<BadWeatherCourierDto>>> GetBadWeatherCouriersAsync(Guid periodId,
        CancellationToken ct = default)
        => _client.GetAsync<List<BadWeatherCourierDto>>(Company($"reports/bad-weather/{periodId}/couriers"), ct);

    /// <summary>Giriş ve yenileme uçlarının yanıt biçimi: token, bitiş zamanı ve oturum.</summary>
    private sealed record DesktopLogin(string Token, DateTimeOffset ExpiresAtUtc, LoginSession Session);
}
