// Stand-in for the Mapsui map library (core types), written for this project because the real
// Mapsui 5 package is not served here. Only the members the app calls. Animations are not played:
// every navigation applies its target at once.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Mapsui.Animations;
using Mapsui.Layers;
using Mapsui.Styles;
using Mapsui.Widgets;

namespace Mapsui
{
    /// <summary>A position in map units. Mutable: the app moves a feature by setting X and Y.</summary>
    public class MPoint
    {
        public MPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public class MRect
    {
        public MRect(double minX, double minY, double maxX, double maxY)
        {
            MinX = Math.Min(minX, maxX);
            MinY = Math.Min(minY, maxY);
            MaxX = Math.Max(minX, maxX);
            MaxY = Math.Max(minY, maxY);
        }

        public double MinX { get; }
        public double MinY { get; }
        public double MaxX { get; }
        public double MaxY { get; }
        public double Width => MaxX - MinX;
        public double Height => MaxY - MinY;
        public MPoint Centroid => new((MinX + MaxX) / 2, (MinY + MaxY) / 2);

        /// <summary>A new rectangle, moved out by <paramref name="amount"/> on every side.</summary>
        public MRect Grow(double amount) => new(MinX - amount, MinY - amount, MaxX + amount, MaxY + amount);
    }

    /// <summary>A tile image's place; the image itself is not kept, since tiles are never drawn.</summary>
    public class MRaster : MRect
    {
        public MRaster(byte[] data, MRect rect) : base(rect.MinX, rect.MinY, rect.MaxX, rect.MaxY)
        {
        }
    }

    /// <summary>What the map shows: centre (map units), resolution (map units per pixel) and
    /// size (pixels, the control's size).</summary>
    public readonly record struct Viewport
    {
        public double CenterX { get; init; }
        public double CenterY { get; init; }
        public double Resolution { get; init; }
        public double Width { get; init; }
        public double Height { get; init; }

        public MPoint ScreenToWorld(double screenX, double screenY)
            => new(CenterX + ((screenX - (Width / 2)) * Resolution), CenterY - ((screenY - (Height / 2)) * Resolution));

        public MPoint WorldToScreen(double worldX, double worldY)
            => new(((worldX - CenterX) / Resolution) + (Width / 2), ((CenterY - worldY) / Resolution) + (Height / 2));
    }

    /// <summary>Holds the viewport and changes it. Durations and easings are accepted and ignored;
    /// each call raises ViewportChanged once if the viewport changed.</summary>
    public class Navigator
    {
        public Viewport Viewport { get; private set; } = new() { Resolution = 1 };

        public event PropertyChangedEventHandler? ViewportChanged;

        /// <summary>Screen size in pixels; the MapControl calls this with its own size.</summary>
        public void SetSize(double width, double height) => Set(Viewport with { Width = width, Height = height });

        public void CenterOn(MPoint center, long duration = -1, Easing? easing = default)
            => Set(Viewport with { CenterX = center.X, CenterY = center.Y });

        public void CenterOnAndZoomTo(MPoint center, double resolution, long duration = -1, Easing? easing = default)
            => Set(Viewport with { CenterX = center.X, CenterY = center.Y, Resolution = resolution });

        public void ZoomTo(double resolution, long duration = -1, Easing? easing = default)
            => Set(Viewport with { Resolution = resolution });

        /// <summary>Zooms so that the map point under <paramref name="centerOfZoomScreen"/> (pixels)
        /// stays where it is.</summary>
        public void ZoomTo(double resolution, MPoint centerOfZoomScreen, long duration = -1, Easing? easing = default)
        {
            var v = Viewport;
            var world = v.ScreenToWorld(centerOfZoomScreen.X, centerOfZoomScreen.Y);
            Set(v with
            {
                Resolution = resolution,
                CenterX = world.X - ((centerOfZoomScreen.X - (v.Width / 2)) * resolution),
                CenterY = world.Y + ((centerOfZoomScreen.Y - (v.Height / 2)) * resolution),
            });
        }

        public void ZoomIn(long duration = -1, Easing? easing = default) => ZoomTo(Viewport.Resolution / 2);

        public void ZoomOut(long duration = -1, Easing? easing = default) => ZoomTo(Viewport.Resolution * 2);

        /// <summary>Centres on the box and picks the resolution that shows all of it. Does nothing
        /// while the viewport has no size, or for a null or empty box.</summary>
        public void ZoomToBox(MRect? box, long duration = -1, Easing? easing = default)
        {
            var v = Viewport;
            if (box is null || v.Width <= 0 || v.Height <= 0)
            {
                return;
            }
            CenterOnAndZoomTo(box.Centroid, Math.Max(box.Width / v.Width, box.Height / v.Height));
        }

        private void Set(Viewport viewport)
        {
            // A non-positive or non-finite resolution would break every conversion, so it is refused.
            if (!(viewport.Resolution > 0) || !double.IsFinite(viewport.Resolution) || viewport == Viewport)
            {
                return;
            }
            Viewport = viewport;
            ViewportChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Viewport)));
        }
    }

    public class Map
    {
        private Color _backColor = Color.White;

        public Map() => Layers.Changed += RequestRefresh;

        public string? CRS { get; set; }
        public LayerCollection Layers { get; } = new();
        public ConcurrentQueue<IWidget> Widgets { get; } = new();
        public Navigator Navigator { get; } = new();

        public Color BackColor
        {
            get => _backColor;
            set
            {
                _backColor = value;
                RequestRefresh();
            }
        }

        /// <summary>Nothing is fetched here, so this only asks the control to repaint.</summary>
        public void RefreshData() => RequestRefresh();

        /// <summary>Raised when the map needs repainting (layers, their data, or the back colour
        /// changed). The MapControl listens.</summary>
        internal event Action? RefreshGraphicsRequest;

        private void RequestRefresh() => RefreshGraphicsRequest?.Invoke();
    }

    public class MapInfo
    {
        internal MapInfo(IFeature? feature) => Feature = feature;

        /// <summary>The feature under the tap, or null.</summary>
        public IFeature? Feature { get; }
    }

    /// <summary>Raised by MapControl.Info on a tap. Keeps the tap position and the viewport of
    /// that moment, and hit-tests on request.</summary>
    public class MapInfoEventArgs : EventArgs
    {
        private readonly MPoint _screenPosition;
        private readonly Viewport _viewport;

        public MapInfoEventArgs(MPoint screenPosition, Viewport viewport)
        {
            _screenPosition = screenPosition;
            _viewport = viewport;
        }

        /// <summary>The point feature under the tap: topmost (last) layer first and, within a layer,
        /// the last feature first (it is drawn on top). A feature is hit when the tap is within
        /// half the pixel size of its largest symbol or image.</summary>
        public MapInfo GetMapInfo(IEnumerable<ILayer> layers)
        {
            foreach (var layer in layers.Reverse())
            {
                if (layer is not MemoryLayer memory)
                {
                    continue;
                }
                var features = memory.Features.ToList();
                for (var i = features.Count - 1; i >= 0; i--)
                {
                    if (features[i] is not PointFeature point)
                    {
                        continue;
                    }
                    var screen = _viewport.WorldToScreen(point.Point.X, point.Point.Y);
                    var radius = StyleMetrics.HitRadius(memory.Style is { } style ? point.Styles.Append(style) : point.Styles);
                    var dx = screen.X - _screenPosition.X;
                    var dy = screen.Y - _screenPosition.Y;
                    if ((dx * dx) + (dy * dy) <= radius * radius)
                    {
                        return new MapInfo(point);
                    }
                }
            }
            return new MapInfo(null);
        }
    }
}

namespace Mapsui.Animations
{
    /// <summary>Accepted for the API's sake; animations are not played.</summary>
    public class Easing
    {
        private Easing()
        {
        }

        public static Easing CubicOut { get; } = new();
    }
}

namespace Mapsui.Widgets
{
    public interface IWidget
    {
    }
}

namespace Mapsui.Projections
{
    /// <summary>WGS84 longitude/latitude to and from EPSG:3857 metres (sphere of radius 6378137).</summary>
    public static class SphericalMercator
    {
        private const double Radius = 6378137;

        public static (double x, double y) FromLonLat(double lon, double lat)
            => (lon * Math.PI / 180 * Radius, Math.Log(Math.Tan((Math.PI / 4) + (lat * Math.PI / 360))) * Radius);

        public static (double lon, double lat) ToLonLat(double x, double y)
            => (x / Radius * 180 / Math.PI, ((2 * Math.Atan(Math.Exp(y / Radius))) - (Math.PI / 2)) * 180 / Math.PI);
    }
}
