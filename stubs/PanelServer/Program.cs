// Stand-in for the company's server, on loopback, so the program's HTTP path (HttpPanelApi, ApiClient,
// RealtimeService, LogUploader, GeocodingService) can be tried on this machine. Not the real server: one
// company account, its data in one DemoPanelApi (the program's own in-memory model), answered in the wire
// format ApiClient reads. Started as the README says. This file: addresses, the version and sign-in checks,
// sign-in, password reset, desktop logs, the hub and a geocoder over places.tsv; CompanyRoutes.cs: the
// company's routes.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using Microsoft.AspNetCore.SignalR;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services.Api;
using static Wire;

var key = Environment.GetEnvironmentVariable("OBRENIA_INTERNAL_API_KEY") is { Length: > 0 } k ? k : NewId();
Version.TryParse(Environment.GetEnvironmentVariable("OBRENIA_MIN_DESKTOP_VERSION"), out var minimum);
var api = new DemoPanelApi(1248.50m);
var company = (await api.GetCompanyAsync()).Value! with { Id = Guid.NewGuid() };
var phone = "0" + company.AuthorizedPhone![3..];
var password = "Panel1234";
var session = new LoginSession(Guid.NewGuid(), company.Name, "CourierCompany", company.Id);
var cookies = new ConcurrentDictionary<string, bool>();
var tokens = new ConcurrentDictionary<string, DateTimeOffset>();
var files = new Dictionary<string, UploadFile>();
string? resetCode = null, resetToken = null;
var gate = new SemaphoreSlim(1);

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.AddSignalR();
// The address the program finds by itself, and the one OBRENIA_API_URL names (a second loopback
// address counts as remote for AppInfo).
var urls = new[] { "http://localhost:5156", Environment.GetEnvironmentVariable("OBRENIA_API_URL") }
    .Where(u => !string.IsNullOrWhiteSpace(u)).Select(u => u!.TrimEnd('/')).Distinct().ToArray();
builder.WebHost.UseUrls(urls);
var app = builder.Build();
var hub = app.Services.GetRequiredService<IHubContext<CompanyHub>>();
app.UseWebSockets();

app.Use(async (ctx, next) =>
{
    var path = ctx.Request.Path.Value ?? "";
    if (path is "/health" or "/search") { await next(); return; }
    if (minimum is not null && Version.TryParse(ctx.Request.Headers[ApiClient.VersionHeader], out var version) && version < minimum)
    {
        await Results.Json(new { message = $"Bu sürüm artık desteklenmiyor; en az {minimum} sürümü gerekli.",
            minimumVersion = minimum.ToString() }, statusCode: 426).ExecuteAsync(ctx);
        return;
    }
    var header = ctx.Request.Headers.Authorization.ToString();
    var bearer = header.StartsWith("Bearer ") ? header[7..] : ctx.Request.Query["access_token"].ToString();
    var byToken = tokens.TryGetValue(bearer, out var expires) && expires > DateTimeOffset.UtcNow;
    var byKey = ctx.Request.Headers["X-Internal-Api-Key"] == key;
    var open = path.StartsWith("/api/desktop/v1/auth/") && !path.EndsWith("/refresh");
    var keyAlone = path.StartsWith("/api/internal/auth/") || path.StartsWith("/api/internal/hubs/") || path == "/api/internal/desktop-logs";
    if (!(open || byToken || byKey && (keyAlone || cookies.ContainsKey(ctx.Request.Cookies["panel-session"] ?? ""))))
    {
        await (byKey || bearer.Length > 0 || path.StartsWith("/api/desktop/")
            ? Results.StatusCode(401)
            : Results.Json(new { title = "Dahili API anahtarı geçersiz." }, statusCode: 401)).ExecuteAsync(ctx);
        return;
    }
    if (path.StartsWith("/api/internal/hubs/")) { await next(); return; }
    // One request at a time on the data; every order a route changed goes to the panels through the hub.
    await gate.WaitAsync();
    try
    {
        var before = (await api.ListOrdersAsync(null, null, int.MaxValue)).Value!;
        await next();
        foreach (var order in (await api.ListOrdersAsync(null, null, int.MaxValue)).Value!.Except(before))
            await hub.Clients.All.SendAsync("order-updated", new { orderId = order.OrderId });
    }
    finally { gate.Release(); }
});

app.MapGet("/health", () => "ok");
app.MapHub<CompanyHub>("api/internal/hubs/courier-company");
app.MapPost("api/internal/desktop-logs", (LogBatch body) =>
{
    Console.WriteLine($"desktop-logs: {body.Entries.Count} kayıt ({body.MachineName}, {body.AppVersion})");
    return Env(null);
});

IResult? WrongPassword(Body b) => b.Phone == phone && b.Password == password
    ? null
    : Results.Json(new { message = "Telefon numarası veya parola hatalı." }, statusCode: 401);
IResult Token()
{
    var token = NewId();
    tokens[token] = DateTimeOffset.UtcNow.AddHours(1);
    return Env(new { token, expiresAtUtc = tokens[token], session });
}
app.MapPost("api/internal/auth/courier-companies", (Body b, HttpContext ctx) =>
{
    if (WrongPassword(b) is { } wrong) return wrong;
    var id = NewId();
    cookies[id] = true;
    ctx.Response.Cookies.Append("panel-session", id, new CookieOptions { HttpOnly = true });
    return Env(session);
});
app.MapPost("api/desktop/v1/auth/login", (Body b) => WrongPassword(b) ?? Token());
app.MapPost("api/desktop/v1/auth/refresh", Token);

foreach (var reset in new[] { "api/internal/auth/courier-companies/password-reset", "api/desktop/v1/auth/password-reset" })
{
    app.MapPost(reset + "/request", (Body b) =>
    {
        if (b.Phone != phone) return Message(404, "Bu numaraya kayıtlı bir hesap bulunamadı.");
        resetCode = RandomNumberGenerator.GetInt32(1_000_000).ToString("D6");
        Console.WriteLine($"Doğrulama kodu ({phone}): {resetCode}");
        return Env(180, "Doğrulama kodu gönderildi.");
    });
    app.MapPost(reset + "/verify", (Body b) =>
    {
        if (resetCode is null || b.Phone != phone || b.Code != resetCode) return Message(400, "Doğrulama kodu hatalı.");
        resetToken = NewId();
        return Env(new PasswordResetToken(resetToken, 600));
    });
    app.MapPost(reset + "/reset", (Body b) =>
    {
        if (resetToken is null || b.ResetToken != resetToken) return Message(400, "Parola sıfırlama oturumu geçersiz.");
        (password, resetCode, resetToken) = (b.NewPassword!, null, null);
        return Env(null, "Parolanız değiştirildi. Yeni parolanızla giriş yapabilirsiniz.");
    });
}

// The geocoder: the shape of a Nominatim search, over the small place list beside this file.
var places = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "places.tsv")).Where(l => !l.StartsWith('#')).Select(l => l.Split('\t')).ToList();
var compare = CultureInfo.InvariantCulture.CompareInfo;
app.MapGet("/search", (string? q) => places
    .Where(p => (q ?? "").Split(' ', ',').Where(w => w.Length > 0)
        .All(w => compare.IndexOf(p[0], w, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0))
    .Take(6).Select(p => new { display_name = p[0], lat = p[1], lon = p[2] }));

CompanyRoutes.Map(app, app.MapGroup($"api/internal/courier-companies/{company.Id}"), api, company, files);

Console.WriteLine($"""
    Sunucu yerine geçen stand-in çalışıyor: {string.Join(", ", urls)}
    Firma hesabı: telefon {phone}, parola {password}
    Dahili anahtar (OBRENIA_INTERNAL_API_KEY): {key}
    En düşük masaüstü sürümü (OBRENIA_MIN_DESKTOP_VERSION): {minimum?.ToString() ?? "yok"}
    """);
app.Run();

static string NewId() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16));

/// <summary>The hub RealtimeService connects to; the server only sends on it.</summary>
sealed class CompanyHub : Hub;

sealed record LogBatch(string? AppVersion, string? MachineName, List<object> Entries);
