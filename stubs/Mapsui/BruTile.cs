// Stand-in for the BruTile map library (tile sources), written for this project because the real
// BruTile 6 package is not served here. Only the members the app calls. Tiles are never fetched.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BruTile.Cache;

namespace BruTile
{
    public interface ITileSource
    {
        ITileSchema Schema { get; }
        string Name { get; }
        Attribution Attribution { get; }
    }

    public interface ITileSchema
    {
    }

    public readonly record struct Attribution(string Text, string Url);

    public readonly struct Extent
    {
        public Extent(double minX, double minY, double maxX, double maxY)
        {
            MinX = minX;
            MinY = minY;
            MaxX = maxX;
            MaxY = maxY;
        }

        public double MinX { get; }
        public double MinY { get; }
        public double MaxX { get; }
        public double MaxY { get; }
    }

    public class TileInfo
    {
        public Extent Extent { get; set; }
    }
}

namespace BruTile.Cache
{
    public interface IPersistentCache<T>
    {
    }
}

namespace BruTile.Predefined
{
    /// <summary>The web-mercator tile schema; a marker only, since no tile is ever requested.</summary>
    public class GlobalSphericalMercator : ITileSchema
    {
    }
}

namespace BruTile.Web
{
    /// <summary>Keeps its schema, name and attribution; there is no network here, so it never
    /// downloads and every tile comes back as null (no tile).</summary>
    public class HttpTileSource : ITileSource
    {
        public HttpTileSource(
            ITileSchema tileSchema,
            string urlFormatter,
            IEnumerable<string>? serverNodes = null,
            string? apiKey = null,
            string? name = null,
            IPersistentCache<byte[]>? persistentCache = null,
            Attribution? attribution = null,
            Action<HttpRequestMessage>? configureHttpRequestMessage = null)
        {
            Schema = tileSchema;
            Name = name ?? "";
            Attribution = attribution ?? new Attribution("", "");
        }

        public ITileSchema Schema { get; }
        public string Name { get; }
        public Attribution Attribution { get; }

        public Task<byte[]?> GetTileAsync(HttpClient httpClient, TileInfo tileInfo, CancellationToken? cancellationToken = null)
            => Task.FromResult<byte[]?>(null);
    }
}
