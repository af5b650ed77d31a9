/*
 * Supplies OpenStreetMap tiles to Mapsui in a light or dark theme. Schema, name and attribution
 * come straight from a wrapped BruTile HttpTileSource. FetchTileAsync downloads each tile through
 * one shared HttpClient, runs the PNG bytes through Recolor, and wraps the result as a raster
 * spanning the tile's extent. Recolor decodes the image, remaps every pixel by its luma and
 * re-encodes it. If decoding or recoloring fails, the untouched download is shown instead.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using BruTile;
using BruTile.Predefined;
using BruTile.Web;
using Mapsui;
using Mapsui.Layers;
using SkiaSharp;

namespace ObreNia.Desktop.Services.Maps;

/// <summary>OSM standart karoları, yükleme sonrası piksel düzeyinde renk eşlemesiyle açık/koyu
/// haritaya çevrilir. Ağ katmanı BruTile'ın kendisidir; yalnızca çözme sonrasında görsel eşleme
/// uygulanır.</summary>
public sealed class StyledTileSource : ITileSource
{
    public const string TileUrl = "https://tile.openstreetmap.org/{z}/{x}/{y}.png";

    /// <summary>
    /// Created once and shared by every instance, with a 20-second timeout and the User-Agent set
    /// in CreateClient.
    /// </summary>
    private static readonly HttpClient Http = CreateClient();

    private readonly HttpTileSource _inner;
    private readonly bool _dark;

    public StyledTileSource(bool dark)
    {
        _dark = dark;
        _inner = new HttpTileSource(
            new GlobalSphericalMercator(),
            TileUrl,
            null,
            null,
            dark ? "osm-dark" : "osm-light",
            null,
            new Attribution("© OpenStreetMap katkıda bulunanlar", "https://www.openstreetmap.org/copyright"),
            null);
    }

    private static HttpClient CreateClient()
    {
        var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        client.DefaultRequestHeaders.UserAgent.ParseAdd("ObreNia.Desktop/1.0 (yerel gelistirme)");
        return client;
    }

    public ITileSchema Schema => _inner.Schema;
    public string Name => _inner.Name;
    public Attribution Attribution => _inner.Attribution;

    public async Task<IFeature?> FetchTileAsync(TileInfo tileInfo)
    {
        var bytes = await _inner.GetTileAsync(Http, tileInfo).ConfigureAwait(false);
        // No bytes means no feature for this tile.
        if (bytes == null)
        {
            return null;
        }

        byte[] recolored;
        try
        {
            recolored = Recolor(bytes, _dark);
        }
        catch
        {
            // Bozuk/desteklenmeyen bir karo haritayı boş bırakmamalı; ham görsel gösterilir.
            recolored = bytes;
        }

        var extent = tileInfo.Extent;
        // The raster is placed by the tile's own extent, so its corners line up with the spherical
        // Mercator schema.
        return new RasterFeature(new MRaster(recolored, new MRect(extent.MinX, extent.MinY, extent.MaxX, extent.MaxY)));
    }

    internal static byte[] Recolor(byte[] png, bool dark)
    {
        using var source = SKBitmap.Decode(png);
        if (source == null)
        {
            // Undecodable data is returned unchanged, the same fallback FetchTileAsync uses when
            // an exception is thrown.
            return png;
        }

        var info = new SKImageInfo(source.Width, source.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
        using var target = new SKBitmap(info);
        var pixels = source.Pixels;
        var mapped = new SKColor[pixels.Length];
        for (var i = 0; i < pixels.Length; i++)
        {
            var r = pixels[i].Red / 255f;
            var g = pixels[i].Green / 255f;
            var b = pixels[i].Blue / 255f;
            // Uses Rec. 709 luma weights. Dark example: white (luma 1) gives n = 0, then emphasis
            // = clamp(0.045 / 0.035) = 1, so it ends at (58, 72, 93). Black gives n = 1 and ends
            // at (219, 224, 237).
            var luma = 0.2126f * r + 0.7152f * g + 0.0722f * b;

            float nr;
            float ng;
            float nb;
            if (dark)
            {
                // Koyu tema: parlaklık ters çevrilir, özgün rengin bir kısmı korunur.
                var n = Curve(1f - luma);
                nr = Lerp(0.090f, 0.860f, n) + (r - luma) * 0.45f;
                ng = Lerp(0.118f, 0.880f, n) + (g - luma) * 0.45f;
                nb = Lerp(0.170f, 0.930f, n) + (b - luma) * 0.45f;
                // Çok açık pikseller koyu zeminde parlamasın; sabit bir koyu tona çekilir.
                var emphasis = Math.Clamp((luma - 0.955f) / 0.035f, 0f, 1f);
                nr = Lerp(nr, 0.227f, emphasis);
                ng = Lerp(ng, 0.282f, emphasis);
                nb = Lerp(nb, 0.365f, emphasis);
            }
            else
            {
                // Açık tema: doygunluk azaltılır ve renkler açık griye doğru çekilir.
                nr = (luma + (r - luma) * 0.58f);
                ng = (luma + (g - luma) * 0.58f);
                nb = (luma + (b - luma) * 0.58f);
                nr = Lerp(0.953f, nr, 0.78f);
                ng = Lerp(0.961f, ng, 0.78f);
                nb = Lerp(0.969f, nb, 0.78f);
            }

            // Alpha is carried over unchanged, so transparent parts of a tile stay transparent.
            mapped[i] = new SKColor(To8(nr), To8(ng), To8(nb), pixels[i].Alpha);
        }
        target.Pixels = mapped;

        using var image = SKImage.FromBitmap(target);
        using var encoded = image.Encode(SKEncodedImageFormat.Png, 90);
        return encoded.ToArray();
    }

    /// <summary>
    /// Clamps to 0..1 and raises to the power 1.1, which slightly darkens mid tones: 0.5 becomes
    /// about 0.47.
    /// </summary>
    private static float Curve(float value) => MathF.Pow(Math.Clamp(value, 0f, 1f), 1.1f);

    private static float Lerp(float a, float b, float t) => a + ((b - a) * t);

    /// <summary>
    /// Rounds to the nearest step and clamps, because the dark mapping's colour offsets can push
    /// values below 0 or above 1.
    /// </summary>
    private static byte To8(float value) => (byte)Math.Clamp((int)MathF.Round(value * 255f), 0, 255);
}
