/*
 * Checks the requests HttpPanelApi builds and how it handles sign-in, with ApiClient sending
 * through a recording handler. It covers key-based sign-in and company-scoped calls, refusal of
 * sessions without a company, token sign-in that saves the session and a restore that refreshes
 * it, and the multipart forms for couriers and announcements. Each test instance points
 * SavedSession.FilePath at a new temp file, and Dispose clears that file and puts the previous
 * path back.
 */
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;

namespace ObreNia.Desktop.Tests;

public class HttpPanelApiTests : IDisposable
{
    /// <summary>
    /// A bare session body whose courierCompanyId equals CompanyId below. Token wraps it in a token
    /// response.
    /// </summary>
    private const string Session = """{"userId":"6f1c2a1e-0000-4000-8000-000000000001","displayName":"Kuzey Kurye","role":"CourierCompany","courierCompanyId":"6f1c2a1e-0000-4000-8000-0000000000cc"}""";
    private static readonly Guid CompanyId = Guid.Parse("6f1c2a1e-0000-4000-8000-0000000000cc");
    private readonly string _savedPath = SavedSession.FilePath;

    public HttpPanelApiTests() => SavedSession.FilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");

    public void Dispose()
    {
        SavedSession.Clear();
        SavedSession.FilePath = _savedPath;
    }

    /// <summary>
    /// token: false gives a client with the key and no token store. token: true gives a token store
    /// and no key. The two modes go to different sign-in routes, as the asserted paths show.
    /// </summary>
    private static HttpPanelApi Api(RecordingServer server, bool token) =>
        new(new ApiClient(new Uri("http://localhost:5156/"), token ? null : "key", token ? new AuthTokenStore() : null, server));

    /// <summary>
    /// Wraps the session in a success envelope with the given token and an expiry one hour ahead.
    /// The triple-dollar raw string makes only triple braces into holes, so the JSON's own braces
    /// stay literal.
    /// </summary>
    private static string Token(string token) =>
        $$$"""{"success":true,"data":{"token":"{{{token}}}","expiresAtUtc":"{{{DateTimeOffset.UtcNow.AddHours(1):O}}}","session":{{{Session}}}}}""";

    [Fact]
    public async Task Cookie_sign_in_posts_the_phone_and_password_and_scopes_later_calls_to_the_company()
    {
        // The sign-in path gets the bare session, and every other path gets an object holding the
        // company id.
        var server = new RecordingServer(path => path.EndsWith("courier-companies") ? Session : """{"id":"6f1c2a1e-0000-4000-8000-0000000000cc"}""");
        using var api = Api(server, token: false);

        var login = await api.LoginAsync("05320000000", "Parola123", remember: true);
        await api.GetCompanyAsync();

        Assert.Equal("Kuzey Kurye", login.Value!.DisplayName);
        // Seen[0] is the sign-in. It goes to the internal courier-company route with phone and
        // password as JSON, plus the key header and the version header.
        Assert.Equal("/api/internal/auth/courier-companies", server.Seen[0].Request.RequestUri!.AbsolutePath);
        Assert.Equal("""{"phone":"05320000000","password":"Parola123"}""", server.Seen[0].Body);
        Assert.Equal("key", server.Seen[0].Request.Headers.GetValues("X-Internal-Api-Key").Single());
        Assert.True(server.Seen[0].Request.Headers.Contains(ApiClient.VersionHeader));
        // The company call that follows is scoped by the courierCompanyId taken from the session.
        Assert.Equal($"/api/internal/courier-companies/{CompanyId}", server.Seen[1].Request.RequestUri!.AbsolutePath);
        // In key mode nothing is saved, even though remember was true.
        Assert.Null(SavedSession.Load());
    }

    [Fact]
    public async Task A_session_without_a_company_id_is_refused()
    {
        // This session has an Admin role and no courierCompanyId, so the sign-in fails with the
        // not-a-company message.
        var server = new RecordingServer(_ => """{"userId":"6f1c2a1e-0000-4000-8000-000000000001","displayName":"Yönetici","role":"Admin"}""");
        using var api = Api(server, token: false);

        var login = await api.LoginAsync("05320000000", "Parola123", remember: false);

        Assert.False(login.IsSuccess);
        Assert.Equal("Bu hesap bir kurye firması hesabı değil.", login.Error);
    }

    [Fact]
    public async Task Token_sign_in_with_remember_saves_the_session_and_a_restore_refreshes_it()
    {
        // Paths ending in login get the token ilk and every other path gets yeni, so the
        // assertions can tell the sign-in response from the refresh response.
        var server = new RecordingServer(path => Token(path.EndsWith("login") ? "ilk" : "yeni"));
        var login = await Api(server, token: true).LoginAsync("05320000000", "Parola123", remember: true);

        Assert.Equal(CompanyId, login.Value!.CourierCompanyId);
        Assert.Contains("\"rememberMe\":true", server.Seen[0].Body);
        var saved = SavedSession.Load();
        Assert.Equal("ilk", saved!.Token);
        // On systems other than Windows, the saved file is readable and writable by its owner
        // only.
        if (!OperatingSystem.IsWindows())
            Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(SavedSession.FilePath));

        // A second api with a fresh token store starts only from the saved session.
        using var restored = Api(server, token: true);
        var outcome = await restored.RestoreAsync(saved);

        Assert.True(outcome.IsSuccess);
        Assert.Equal(CompanyId, restored.CompanyId);
        Assert.Equal("/api/desktop/v1/auth/refresh", server.Seen[1].Request.RequestUri!.AbsolutePath);
        // The refresh sends the saved token as the bearer parameter. Its response replaces both
        // the in-memory token and the saved one.
        Assert.Equal("ilk", server.Seen[1].Request.Headers.Authorization!.Parameter);
        Assert.Equal("yeni", restored.Client.Tokens!.Token);
        Assert.Equal("yeni", SavedSession.Load()!.Token);
    }

    [Fact]
    public async Task Courier_form_goes_as_named_parts_with_indexed_classes_and_files()
    {
        var server = new RecordingServer(path => path.EndsWith("courier-companies")
            ? Session
            : """{"success":true,"data":"6f1c2a1e-0000-4000-8000-0000000000aa","message":"Kaydedildi."}""");
        using var api = Api(server, token: false);
        await api.LoginAsync("05320000000", "Parola123", remember: false);

        var created = await api.CreateCourierAsync(new CourierForm
        {
            FirstName = " Ali ", LastName = "Kaya", Phone = "05321112233", VehicleType = 2,
            DriverLicenseClasses = ["A2", "B"], DriverLicenseExpiresOn = new DateOnly(2030, 3, 5),
            DriverLicenseFront = new UploadFile("on.jpg", "image/jpeg", [1, 2]),
            CriminalRecord = new UploadFile("sicil.pdf", "", [3]),
        });

        Assert.Equal(Guid.Parse("6f1c2a1e-0000-4000-8000-0000000000aa"), created.Value);
        // Seen[1] because Seen[0] is the sign-in. Parts maps each part name to its text, or, for a
        // file, to its file name and content type.
        var (request, _, parts) = server.Seen[1];
        Assert.Equal(HttpMethod.Post, request.Method);
        Assert.Equal("Ali", parts["FirstName"]);
        Assert.Equal("2", parts["VehicleType"]);
        // List values are sent as indexed part names, so the second licence class is
        // DriverLicenseClasses[1].
        Assert.Equal("B", parts["DriverLicenseClasses[1]"]);
        // Dates are sent as year-month-day text.
        Assert.Equal("2030-03-05", parts["DriverLicenseExpiresOn"]);
        // File parts have lowercase-first names, while text fields keep the property names.
        Assert.Equal("on.jpg image/jpeg", parts["driverLicenseFront"]);
        Assert.Equal("sicil.pdf application/octet-stream", parts["criminalRecord"]);
        // Unset fields such as Id and the licence back send no part at all.
        Assert.False(parts.ContainsKey("Id") || parts.ContainsKey("driverLicenseBack"));
    }

    [Fact]
    public async Task Announcement_form_names_the_couriers_only_when_targeted_and_carries_the_image()
    {
        var server = new RecordingServer(path => path.EndsWith("courier-companies") ? Session : """{"success":true,"message":"Gönderildi."}""");
        using var api = Api(server, token: false);
        await api.LoginAsync("05320000000", "Parola123", remember: false);
        Guid[] couriers = [Guid.NewGuid(), Guid.NewGuid()];

        // The first call targets the two couriers and attaches an image. The second goes to all
        // couriers while still being handed the id list, and has no image.
        var targeted = await api.CreateAnnouncementAsync(" Yağmur ", "Dikkatli sürün.", false, couriers,
            new UploadFile("yagmur.png", "image/png", [7]));
        await api.CreateAnnouncementAsync("Bakım", "Gece bakım var.", true, couriers, null);

        Assert.Equal("Gönderildi.", targeted.Message);
        Assert.Equal("Yağmur", server.Seen[1].Parts["title"]);
        // The courier ids are sent as one comma-joined part.
        Assert.Equal(string.Join(",", couriers), server.Seen[1].Parts["courierIds"]);
        Assert.Equal("yagmur.png image/png", server.Seen[1].Parts["image"]);
        Assert.Equal("true", server.Seen[2].Parts["allCouriers"]);
        // With allCouriers true, the ids are left out even though they were passed, and a null
        // image sends no part.
        Assert.False(server.Seen[2].Parts.ContainsKey("courierIds") || server.Seen[2].Parts.ContainsKey("image"));
    }
}
