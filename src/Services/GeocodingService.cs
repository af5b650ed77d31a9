/*
 * Turns a free-text query into at most six coordinate results from a Nominatim-style search
 * endpoint, limited to country code tr and Turkish names. All instances share one static
 * HttpClient with a 10-second timeout and fixed User-Agent, while each instance spaces its own
 * calls one second apart. Request, timeout and JSON failures return an empty list.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ObreNia.Desktop.Services;

public sealed record GeoResult(string DisplayName, double Latitude, double Longitude);

/// <summary>OpenStreetMap Nominatim — demo amaçlı; Nominatim'in kullanım politikasına uyar (User-Agent, saniyede 1).
/// <see cref="AppInfo.GeocoderUrl"/> points it at another server of the same shape.</summary>
public sealed class GeocodingService
{
    private static readonly HttpClient Http = CreateClient();

    /// <summary>
    /// Per instance, so separate instances do not throttle each other; MinValue lets the first call
    /// go without waiting.
    /// </summary>
    private DateTimeOffset _last = DateTimeOffset.MinValue;

    private static HttpClient CreateClient()
    {
        var c = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        c.DefaultRequestHeaders.UserAgent.ParseAdd("ObreNia.Desktop.Demo");
        return c;
    }

    /// <summary>Nominatim politikası gereği saniyede en fazla bir istek: önceki aramadan bu yana eksik kalan süre kadar bekler.</summary>
    public async Task<IReadOnlyList<GeoResult>> SearchAsync(string query, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(query)) return Array.Empty<GeoResult>();
        // If the last search was 300 ms ago, this waits 700 ms; cancellation here throws, since it
        // is outside the try.
        var wait = TimeSpan.FromSeconds(1) - (DateTimeOffset.UtcNow - _last);
        if (wait > TimeSpan.Zero) await Task.Delay(wait, ct);
        _last = DateTimeOffset.UtcNow;

        // Trimming the slash keeps "/search" from being doubled.
        var geocoder = AppInfo.GeocoderUrl.Length > 0 ? AppInfo.GeocoderUrl.TrimEnd('/') : "https://nominatim.openstreetmap.org";
        var url = geocoder + "/search?format=jsonv2&limit=6&countrycodes=tr&accept-language=tr&q="
            + Uri.EscapeDataString(query.Trim());
        try
        {
            // A null JSON body counts as no results.
            var items = await Http.GetFromJsonAsync<List<NominatimItem>>(url, ct) ?? new List<NominatimItem>();
            // Only Lat is checked before parsing.
            return items
                .Where(x => double.TryParse(x.Lat, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                .Select(x => new GeoResult(
                    x.DisplayName ?? query,
                    double.Parse(x.Lat!, CultureInfo.InvariantCulture),
                    double.Parse(x.Lon!, CultureInfo.InvariantCulture)))
                .ToList();
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            // TaskCanceledException covers both the timeout and caller cancellation during the
            // request.
            return Array.Empty<GeoResult>();
        }
    }

    private sealed class NominatimItem
    {
        [JsonPropertyName("display_name")] public string? DisplayName { get; set; }
        [JsonPropertyName("lat")] public string? Lat { get; set; }
        [JsonPropertyName("lon")] public string? Lon { get; set; }
    }
}
