/*
 * Shows couriers from a TrackingViewModel on a Mapsui map inside an Avalonia control, with a
 * theme-matched tile layer beneath a route layer and a courier layer. When the view model raises
 * Refreshed, Redraw reconciles a per-courier marker dictionary and starts a timed glide for
 * markers that moved; the timer then runs Animate until every glide ends. RebuildMarkers groups
 * unselected markers into grid cells sized in screen pixels, so crowded couriers collapse into a
 * numbered cluster, and draws the selected courier last with a halo and name label. RebuildRoute
 * draws the selected busy courier's leg, while clicks, focus and fit requests move the camera.
 * Event subscriptions follow the data context and are dropped when the view leaves the visual
 * tree.
 */
using System.Net.Http;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using BruTile;
using BruTile.Predefined;
using Mapsui;
using Mapsui.Layers;
using Mapsui.Nts;
using Mapsui.Projections;
using Mapsui.Styles;
using Mapsui.Tiling.Layers;
using Mapsui.UI.Avalonia;
using NetTopologySuite.Geometries;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Maps;
using ObreNia.Desktop.ViewModels;

namespace ObreNia.Desktop.Views;

public partial class CourierMapView : UserControl
{
    /// <summary>
    /// Marker colours by courier state. OfflineColor covers every state other than Busy and Idle,
    /// and BrandColor draws the route line and its end square.
    /// </summary>
    private static readonly Color BusyColor = Color.FromArgb(255, 245, 158, 11);
    private static readonly Color IdleColor = Color.FromArgb(255, 34, 197, 94);
    private static readonly Color OfflineColor = Color.FromArgb(255, 148, 163, 184);
    private static readonly Color BrandColor = Color.FromArgb(255, 47, 168, 189);

    public static readonly StyledProperty<bool> ShowSearchProperty =
        AvaloniaProperty.Register<CourierMapView, bool>(nameof(ShowSearch), defaultValue: true);

    public bool ShowSearch
    {
        get => GetValue(ShowSearchProperty);
        set => SetValue(ShowSearchProperty, value);
    }

    /// <summary>
    /// Side of a cluster cell in screen pixels. RebuildMarkers multiplies it by the resolution in
    /// metres per pixel, so at 10 m/px a cell is 340 m wide.
    /// </summary>
    private const double ClusterPixels = 34;
    private readonly MemoryLayer _couriers;
    private readonly MemoryLayer _route;
    /// <summary>
    /// Keyed by courier id, it keeps each courier's drawn position and glide state between
    /// refreshes and reuses its PointFeature. _tilesDark is null until the first ApplyMapTheme, and
    /// _clusteredAt stays 0 until the first RebuildMarkers.
    /// </summary>
    private readonly Dictionary<Guid, Marker> _markers = new();
    private ILayer? _tiles;
    private bool? _tilesDark;
    private double _clusteredAt;

    private TrackingViewModel? _vm;
    /// <summary>
    /// Runs at about 30 frames a second. Redraw starts it only when some marker has a glide
    /// pending, and Animate stops it once all glides finish.
    /// </summary>
    private readonly DispatcherTimer _animation = new() { Interval = TimeSpan.FromMilliseconds(33), };

    private static readonly TimeSpan MoveDuration = TimeSpan.FromMilliseconds(700);

    /// <summary>
    /// X/Y is what is drawn, From/To are the ends of the current glide, and ToX/ToY doubles as the
    /// last target that Redraw compares new positions against.
    /// </summary>
    private sealed class Marker
    {
        public double X, Y;           // displayed, projected meters
        public double FromX, FromY, ToX, ToY;
        public DateTime MoveStart;
        public bool Moving;
        public PointFeature Feature = null!;
    }

    public CourierMapView()
    {
        // With the layer style set to null, only each feature's own styles are drawn.
        _couriers = new MemoryLayer("kuryeler")
        {
            Style = null,
        };
        _route = new MemoryLayer("rota")
        {
            Style = null,
        };
        InitializeComponent();

        var map = new Mapsui.Map
        {
            CRS = "EPSG:3857",
        };
        map.Widgets.Clear();
        // Both layers go into group 0, and the route is added first so courier markers draw over
        // the line.
        map.Layers.Add(_route, 0);
        map.Layers.Add(_couriers, 0);
        var (centerX, centerY) = SphericalMercator.FromLonLat(29.060, 40.190);
        // Starts at a resolution of 40 metres per pixel.
        map.Navigator.CenterOnAndZoomTo(new MPoint(centerX, centerY), 40, -1);
        map.Navigator.ViewportChanged += (_, _) => OnViewportChanged();
        MapView.Map = map;
        MapView.Info += OnMapInfo;

        // Marks wheel events as handled at this control, even if something already handled them,
        // so scrolling over the map does not bubble to an enclosing container.
        AddHandler(PointerWheelChangedEvent, (_, e) => e.Handled = true, Avalonia.Interactivity.RoutingStrategies.Bubble, handledEventsToo: true);

        // _tilesDark is still null here, so this call builds the first tile layer.
        ApplyMapTheme();

        _animation.Tick += (_, _) => Animate();
        ActualThemeVariantChanged += (_, _) => ApplyMapTheme();

        // Attach returns early for the view model it already holds, so this handler and the
        // visual-tree handler can both fire without subscribing twice.
        DataContextChanged += (_, _) => Attach(DataContext as TrackingViewModel);
        // The timer holds a reference to this view through its Tick handler, and the view holds
        // the view model's events, so both are released when the view leaves the visual tree,
        // and the view model is taken up again when the view comes back.
        AttachedToVisualTree += (_, _) => Attach(DataContext as TrackingViewModel);
        DetachedFromVisualTree += (_, _) =>
        {
            _animation.Stop();
            Attach(null);
        };
    }

    /// <summary>The tile layer is picked per theme — a dark map on a light surface (or the
    /// reverse) is what a map looks like when the two sides aren't speaking to each other.</summary>
    private void ApplyMapTheme()
    {
        var dark = ActualThemeVariant == Avalonia.Styling.ThemeVariant.Dark;
        // The tile layer is only replaced when the variant actually flips. Background colour and
        // repaint still run on every call.
        if (_tilesDark != dark)
        {
            if (_tiles is not null)
            {
                MapView.Map.Layers.Remove(_tiles);
            }
            var source = new StyledTileSource(dark);
            _tiles = new TileLayer(source, 200, 300, null, null, -1, -1, source.FetchTileAsync) { Name = "karolar" };
            // Index 0 puts the tiles beneath the route and courier layers.
            MapView.Map.Layers.Insert(0, _tiles, 0);
            _tilesDark = dark;
            MapView.Map.RefreshData();
        }
        MapView.Map.BackColor = dark
            ? Color.FromArgb(255, 23, 30, 43)
            : Color.FromArgb(255, 243, 245, 247);
        MapView.RefreshGraphics();
    }

    private void Attach(TrackingViewModel? vm)
    {
        if (_vm == vm)
        {
            return;
        }
        // The old view model's handlers are removed before switching, so a replaced view model no
        // longer drives this view.
        if (_vm is not null)
        {
            _vm.Refreshed -= Redraw;
            _vm.FocusRequested -= FocusOn;
            _vm.FitRequested -= FitAll;
        }
        _vm = vm;
        if (_vm is null)
        {
            return;
        }
        _vm.Refreshed += Redraw;
        _vm.FocusRequested += FocusOn;
        _vm.FitRequested += FitAll;
        // Draws at once rather than waiting for the next Refreshed.
        Redraw();
    }

    // ── buttons ──────────────────────────────────────────────

    private void ZoomIn(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => MapView.Map.Navigator.ZoomIn();

    private void ZoomOut(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => MapView.Map.Navigator.ZoomOut();

    // ── live data ────────────────────────────────────────────

    private void Redraw()
    {
        if (_vm is null)
        {
            return;
        }

        // A fresh list: add the new markers, start a glide for the ones that moved,
        // and let go of the ones that went away.
        var visibleIds = new HashSet<Guid>();
        foreach (var item in _vm.Visible)
        {
            visibleIds.Add(item.CourierId);
            // Projects longitude/latitude into EPSG:3857 metres, the same units as the map and the
            // marker fields.
            var (x, y) = SphericalMercator.FromLonLat(item.Location.Longitude, item.Location.Latitude);
            if (!_markers.TryGetValue(item.CourierId, out var marker))
            {
                // A new courier appears at its position with no glide.
                marker = new Marker
                {
                    X = x,
                    Y = y,
                    ToX = x,
                    ToY = y,
                    Feature = new PointFeature(new MPoint(x, y)),
                };
                _markers[item.CourierId] = marker;
            }
            else if (Math.Abs(marker.ToX - x) > 0.5 || Math.Abs(marker.ToY - y) > 0.5)
            {
                // A target change over half a metre starts a glide from where the marker is drawn
                // now, so a marker already mid-glide turns smoothly. For example, a marker drawn
                // at X=100 heading to 200 that gets a new target of 300 glides from 100 to 300.
                marker.FromX = marker.X;
                marker.FromY = marker.Y;
                marker.ToX = x;
                marker.ToY = y;
                marker.MoveStart = DateTime.UtcNow;
                marker.Moving = true;
            }
        }
        // The keys are copied with ToList because the dictionary cannot be changed while it is
        // being enumerated.
        foreach (var gone in _markers.Keys.Where(k => !visibleIds.Contains(k)).ToList())
        {
            _markers.Remove(gone);
        }

        if (_markers.Values.Any(m => m.Moving))
        {
            _animation.Start();
        }
        // The route is rebuilt on every refresh, so a change of selection or courier state is
        // reflected.
        RebuildMarkers();
        RebuildRoute();
    }

    private void Animate()
    {
        var now = DateTime.UtcNow;
        var stillMoving = false;
        foreach (var marker in _markers.Values)
        {
            if (!marker.Moving)
            {
                continue;
            }
            // t is the elapsed fraction of the 700 ms glide, clamped to 1.
            var t = Math.Min(1, (now - marker.MoveStart).TotalMilliseconds / MoveDuration.TotalMilliseconds);
            // Cubic ease-out: at t=0.5, e=1−0.125=0.875, so the marker has covered 87.5% of the
            // way at half the time. At t=1, e=1 and the marker lands exactly on To.
            var e = 1 - Math.Pow(1 - t, 3);
            marker.X = marker.FromX + ((marker.ToX - marker.FromX) * e);
            marker.Y = marker.FromY + ((marker.ToY - marker.FromY) * e);
            if (t >= 1)
            {
                marker.Moving = false;
            }
            else
            {
                stillMoving = true;
            }
        }
        // Clustering is redone every frame, so gliding markers can join or leave clusters
        // mid-glide.
        RebuildMarkers();
        if (!stillMoving)
        {
            _animation.Stop();
        }
    }

    private void OnViewportChanged()
    {
        // Rebuilding the whole layer is not free, so a small zoom change is skipped.
        var resolution = MapView.Map.Navigator.Viewport.Resolution;
        // Skips relative resolution changes under 8%. From 10 m/px, 10.5 is skipped (5%) and 11
        // rebuilds (10%). Pure pans keep the same resolution and are skipped too; cell keys are in
        // world metres, so panning does not change grouping. A zero _clusteredAt forces the first
        // build.
        if (_clusteredAt > 0 && Math.Abs(resolution - _clusteredAt) / _clusteredAt < 0.08)
        {
            return;
        }
        RebuildMarkers();
    }

    private void RebuildMarkers()
    {
        if (_vm is null)
        {
            return;
        }
        // The 0.01 floor keeps the cell size positive, so the division in the cell key never
        // divides by zero.
        var resolution = Math.Max(MapView.Map.Navigator.Viewport.Resolution, 0.01);
        _clusteredAt = resolution;
        var cell = ClusterPixels * resolution;
        var selected = _vm.Selected;
        var features = new List<IFeature>();
        var cells = new Dictionary<(long, long), List<(CourierItemViewModel Item, Marker Marker)>>();
        foreach (var item in _vm.Visible)
        {
            // The selected courier never enters a cluster. It is drawn separately and added last
            // so it sits on top.
            if (!_markers.TryGetValue(item.CourierId, out var marker) || item == selected)
            {
                continue;
            }
            // Floor, not truncation, keeps negative coordinates in their own cells. With a 340 m
            // cell, X=−500 gives −2 while X=500 gives 1. Grouping is by fixed cells, so two close
            // markers on either side of a cell edge stay apart.
            var key = ((long)Math.Floor(marker.X / cell), (long)Math.Floor(marker.Y / cell));
            if (!cells.TryGetValue(key, out var group))
            {
                cells[key] = group = new();
            }
            group.Add((item, marker));
        }
        foreach (var group in cells.Values)
        {
            // A cell with one courier is drawn as an ordinary marker.
            if (group.Count == 1)
            {
                var (item, marker) = group[0];
                features.Add(CourierFeature(item, marker, false));
            }
            else
            {
                // A cluster sits at the average of its members' drawn positions.
                var x = group.Average(g => g.Marker.X);
                var y = group.Average(g => g.Marker.Y);
                // Count + bounds ride along as fields so a click can zoom to exactly
                // where those couriers are, then fall apart into their own markers.
                var feature = new PointFeature(new MPoint(x, y));
                // The count is a string for the label column. The bounds are stored as doubles
                // because OnMapInfo recognises a cluster by matching them as double.
                feature["sayi"] = group.Count.ToString();
                feature["x0"] = group.Min(g => g.Marker.X);
                feature["y0"] = group.Min(g => g.Marker.Y);
                feature["x1"] = group.Max(g => g.Marker.X);
                feature["y1"] = group.Max(g => g.Marker.Y);
                feature.Styles.Add(new SymbolStyle
                {
                    SymbolType = SymbolType.Ellipse,
                    SymbolScale = 0.95,
                    Fill = new Brush(Color.FromArgb(255, 30, 41, 59)),
                    Outline = new Pen(Color.White, width: 3),
                });
                feature.Styles.Add(new LabelStyle
                {
                    LabelColumn = "sayi",
                    ForeColor = Color.White,
                    BackColor = new Brush(Color.Transparent),
                    Font = new Font { Size = 12, Bold = true },
                    Offset = new Offset(0, 0),
                });
                features.Add(feature);
            }
        }
        // Only the selected courier is labelled.
        if (selected is not null && _markers.TryGetValue(selected.CourierId, out var selMarker))
        {
            features.Add(CourierFeature(selected, selMarker, true));
        }
        // Cluster features are new on every rebuild, while single couriers reuse their marker's
        // feature.
        _couriers.Features = features;
        _couriers.DataHasChanged();
        MapView.RefreshGraphics();
    }

    private PointFeature CourierFeature(CourierItemViewModel item, Marker marker, bool selected)
    {
        // Moving markers update their existing feature object.
        var feature = marker.Feature;
        feature.Point.X = marker.X;
        feature.Point.Y = marker.Y;
        // The same feature object is reused on every rebuild, so its data and styles are reset
        // here. Without this, styles would pile up with each frame.
        feature.Data = null;
        feature["id"] = item.CourierId.ToString();
        feature["etiket"] = item.Name;
        feature.Styles.Clear();

        // Here the state colour only tints the selection halo; the icon itself comes from
        // MarkerIcons.For.
        var color = item.State switch
        {
            CourierState.Busy => BusyColor,
            CourierState.Idle => IdleColor,
            _ => OfflineColor,
        };
        if (selected)
        {
            // A translucent disk (alpha 64) at nearly twice the icon scale marks the selection
            // behind the icon.
            feature.Styles.Add(new SymbolStyle
            {
                SymbolType = SymbolType.Ellipse,
                SymbolScale = 1.9,
                Fill = new Brush(Color.FromArgb(64, color.R, color.G, color.B)),
                Outline = null,
            });
        }
        feature.Styles.Add(new ImageStyle
        {
            Image = new Mapsui.Styles.Image { Source = MarkerIcons.For(item.State) },
            SymbolScale = selected ? 0.62 : 0.46,
        });
        if (selected)
        {
            feature.Styles.Add(new LabelStyle
            {
                LabelColumn = "etiket",
                Offset = new Offset(0, -30),
                BackColor = new Brush(Color.FromArgb(240, 15, 23, 42)),
                ForeColor = Color.White,
                Font = new Font { Size = 12, Bold = true },
                HorizontalAlignment = LabelStyle.HorizontalAlignmentEnum.Center,
            });
        }
        return feature;
    }

    private void RebuildRoute()
    {
        // An Idle courier's stale order must not keep drawing its old leg.
        var features = new List<IFeature>();
        // Only a selected courier that is busy gets a route. In any other case the empty list
        // below clears the layer.
        if (_vm?.Selected is { IsBusy: true } busy)
        {
            var location = busy.Location;
            var coords = new List<Coordinate>();
            if (!string.IsNullOrEmpty(location.RoutePolyline))
            {
                // The decoder yields (lat, lon) pairs, so the order is swapped for FromLonLat.
                foreach (var (lat, lon) in PolylineDecoder.Decode(location.RoutePolyline))
                {
                    var (x, y) = SphericalMercator.FromLonLat(lon, lat);
                    coords.Add(new Coordinate(x, y));
                }
            }
            // With fewer than two decoded points, a straight line from the current location to the
            // destination is used, when both destination coordinates are present.
            if (coords.Count < 2 && location is { DestinationLatitude: { } dlat, DestinationLongitude: { } dlon })
            {
                var (ax, ay) = SphericalMercator.FromLonLat(location.Longitude, location.Latitude);
                var (bx, by) = SphericalMercator.FromLonLat(dlon, dlat);
                coords = [new Coordinate(ax, ay), new Coordinate(bx, by)];
            }
            if (coords.Count >= 2)
            {
                var line = new GeometryFeature(new LineString([.. coords]));
                line.Styles.Add(new VectorStyle { Line = new Pen(BrandColor, 5) { PenStrokeCap = PenStrokeCap.Round } });
                features.Add(line);

                // A square marks the last point of the line.
                var end = coords[^1];
                features.Add(new PointFeature(new MPoint(end.X, end.Y))
                {
                    Styles = { new SymbolStyle { SymbolType = SymbolType.Rectangle, SymbolScale = 0.45, Fill = new Brush(BrandColor), Outline = new Pen(Color.White, 3) } },
                });
            }
        }
        _route.Features = features;
        _route.DataHasChanged();
        MapView.RefreshGraphics();
    }

    // ── click ────────────────────────────────────────────────

    private void OnMapInfo(object? sender, MapInfoEventArgs e)
    {
        // Hit-testing is limited to the courier layer, so the route line is never picked.
        var feature = e.GetMapInfo(new[] { _couriers })?.Feature;
        if (feature is null || _vm is null)
        {
            return;
        }
        if (feature["sayi"] is not null
            && feature["x0"] is double x0 && feature["y0"] is double y0
            && feature["x1"] is double x1 && feature["y1"] is double y1)
        {
            var box = new MRect(x0, y0, x1, y1);
            // The margin grows with the spread and never drops below 250 m. A 1000×400 box grows
            // by 850; couriers at one point still get a 250 m frame.
            var span = Math.Max(box.Width, box.Height);
            MapView.Map.Navigator.ZoomToBox(box.Grow((span * 0.6) + 250), duration: 400, easing: Mapsui.Animations.Easing.CubicOut);
            return;
        }
        // Anything else must carry a parsable courier id, or the click is ignored.
        if (feature["id"] is not string raw || !Guid.TryParse(raw, out var courierId))
        {
            return;
        }
        // Selects the visible courier with that id through the view model's command.
        _vm.SelectCommand.Execute(_vm.Visible.FirstOrDefault(x => x.CourierId == courierId));
    }

    private void FocusOn(CourierItemViewModel item)
    {
        var loc = item.Location;
        var (x, y) = SphericalMercator.FromLonLat(loc.Longitude, loc.Latitude);
        if (item.IsBusy && loc is { DestinationLatitude: { } dlat, DestinationLongitude: { } dlon })
        {
            // Box the courier together with its destination with some margin.
            var (dx, dy) = SphericalMercator.FromLonLat(dlon, dlat);
            var box = new MRect(Math.Min(x, dx), Math.Min(y, dy), Math.Max(x, dx), Math.Max(y, dy));
            // The extra 500 m gives a frame even when the courier is at its destination.
            var span = Math.Max(box.Width, box.Height) + 500;
            // The box is stretched left by 0.6 span and down by 0.9 span, which places courier and
            // destination in the upper right of the view. For a 1000 m-wide, flat box, span is
            // 1500, so the box gains 900 m on the left and 1350 m below, then 375 m on every side.
            box = new MRect(box.MinX - (span * 0.6), box.MinY - (span * 0.9), box.MaxX, box.MaxY);
            MapView.Map.Navigator.ZoomToBox(box.Grow(span * 0.25), duration: 450, easing: Mapsui.Animations.Easing.CubicOut);
            return;
        }
        // Nothing to frame (Idle, or no destination yet): zoom in on the courier, with the
        // centre dropped below it.
        var resolution = MapView.Map.Navigator.Viewport.Resolution;
        // Zooms to 6 m/px with the centre placed 140 px below the courier at the current
        // resolution, capped at 6. At 20 m/px that is 840 m, so after zooming the courier sits 140
        // px above centre.
        MapView.Map.Navigator.CenterOnAndZoomTo(
            new MPoint(x, y - (140 * Math.Min(resolution, 6))), 6, duration: 450,
            easing: Mapsui.Animations.Easing.CubicOut);
    }

    private void FitAll()
    {
        if (_vm is null)
        {
            return;
        }
        // Fits the visible couriers, or every courier if none are visible.
        var items = _vm.Visible.Count > 0 ? _vm.Visible.ToList() : _vm.All.ToList();
        if (items.Count == 0)
        {
            return;
        }
        var points = items.Select(
            i => SphericalMercator.FromLonLat(i.Location.Longitude, i.Location.Latitude)).ToList();
        var box = new MRect(
            points.Min(p => p.x), points.Min(p => p.y),
            points.Max(p => p.x), points.Max(p => p.y));
        var span = Math.Max(box.Width, box.Height);
        // A single courier gives a zero-size box, which the fixed 600 m margin turns into a usable
        // frame.
        MapView.Map.Navigator.ZoomToBox(box.Grow((span * 0.25) + 600), duration: 500, easing: Mapsui.Animations.Easing.CubicOut);
    }
}
