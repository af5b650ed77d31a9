// Stand-in for the Mapsui map library (tile layers), written for this project because the real
// Mapsui 5 package is not served here. Only the members the app calls. A tile layer keeps its tile
// source and draws nothing: tiles are never fetched (no network here).
using System;
using System.Threading.Tasks;
using BruTile;
using BruTile.Predefined;
using BruTile.Web;
using Mapsui.Layers;
using Mapsui.Tiling.Fetcher;
using Mapsui.Tiling.Layers;
using Mapsui.Tiling.Rendering;

namespace Mapsui.Tiling.Fetcher
{
    public interface IDataFetchStrategy
    {
    }
}

namespace Mapsui.Tiling.Rendering
{
    public interface IRenderFetchStrategy
    {
    }
}

namespace Mapsui.Tiling.Layers
{
    public class TileLayer : BaseLayer
    {
        public TileLayer(
            ITileSource tileSource,
            int minTiles = 200,
            int maxTiles = 300,
            IDataFetchStrategy? dataFetchStrategy = null,
            IRenderFetchStrategy? renderFetchStrategy = null,
            int minExtraTiles = -1,
            int maxExtraTiles = -1,
            Func<TileInfo, Task<IFeature?>>? fetchTileAsFeature = null)
        {
            TileSource = tileSource;
            Name = tileSource.Name;
        }

        public ITileSource TileSource { get; }
    }
}

namespace Mapsui.Tiling
{
    public static class OpenStreetMap
    {
        public static TileLayer CreateTileLayer(string? userAgent = null) => new(new HttpTileSource(
            new GlobalSphericalMercator(),
            "https://tile.openstreetmap.org/{z}/{x}/{y}.png",
            name: "OpenStreetMap",
            attribution: new Attribution("© OpenStreetMap contributors", "https://www.openstreetmap.org/copyright")));
    }
}
