/*
 * Lets the user pick a location on an OpenStreetMap map, and mirrors the coordinates of whichever
 * RestaurantFormDialogViewModel becomes the DataContext as a single pin. Coordinate and step
 * changes redraw the pin through Refresh. A tap is converted from screen pixels to latitude and
 * longitude and passed to SetLocation. The background colour and tile opacity follow the light or
 * dark theme.
 */
namespace ObreNia.Desktop.Views.Common;

using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Avalonia.Threading;
using Mapsui;
using Mapsui.Layers;
using Mapsui.Projections;
using Mapsui.Styles;
using Mapsui.Tiling;
using Mapsui.UI.Avalonia;
using ObreNia.Desktop.ViewModels.Dialogs;

public partial class LocationPickerView : UserControl
{
    private readonly MemoryLayer _pin;
    private readonly Mapsui.Layers.ILayer _tiles;
    private RestaurantFormDialogViewModel? _vm;

    public LocationPickerView()
    {
        // Style is cleared so that only the per-feature style added in Refresh decides how the pin
        // looks.
        _pin = new MemoryLayer("pin") { Style = null };
        _tiles = OpenStreetMap.CreateTileLayer("ObreNia.Desktop.Demo");

        // This must run before PickerMap is used below.
        InitializeComponent();

        var map = new Map { CRS = "EPSG:3857" };
        map.Layers.Add(_tiles, index: 0);
        // Added after the tiles, so the pin layer is drawn over them.
        map.Layers.Add(_pin);
        // Default map focus
        var (cx, cy) = SphericalMercator.FromLonLat(29.06, 40.19);
        map.Navigator.CenterOnAndZoomTo(new MPoint(cx, cy), 40);
        PickerMap.Map = map;

        ApplyTheme();
        ActualThemeVariantChanged += (_, _) => ApplyTheme();
        PickerMap.Tapped += OnTapped;
        DataContextChanged += (_, _) => Attach(DataContext as RestaurantFormDialogViewModel);
    }

    private void ApplyTheme()
    {
        var dark = ActualThemeVariant == ThemeVariant.Dark;
        _tiles.Opacity = dark ? 0.42 : 0.50;
        PickerMap.Map.BackColor = dark
            ? Mapsui.Styles.Color.FromArgb(255, 19, 28, 46)
            : Mapsui.Styles.Color.FromArgb(255, 246, 248, 250);
    }

    /// <summary>
    /// Unsubscribes from the previous view model before subscribing to the new one, so a replaced
    /// DataContext stops moving the pin. A null or non-matching DataContext leaves the view
    /// detached.
    /// </summary>
    private void Attach(RestaurantFormDialogViewModel? vm)
    {
        if (_vm is not null)
        {
            _vm.PropertyChanged -= OnVmChanged;
        }
        _vm = vm;
        if (_vm is null)
        {
            return;
        }
        _vm.PropertyChanged += OnVmChanged;
        Refresh(center: true);
    }

    private void OnVmChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(RestaurantFormDialogViewModel.Latitude)
            or nameof(RestaurantFormDialogViewModel.Longitude))
        {
            Refresh(center: true);
        }
        if (e.PropertyName == nameof(RestaurantFormDialogViewModel.Step)
            && _vm?.IsStep3 == true)
        {
            // Step 3'e gecildi: harita tam bu step'te gorunur; render'a verip
            // konumu pine odakla (gizliyken yapilan onceki odak uygulanmiyordu).
            Dispatcher.UIThread.Post(() => Refresh(center: true));
        }
    }

    private void OnTapped(object? sender, TappedEventArgs e)
    {
        if (_vm is null)
        {
            return;
        }
        var p = e.GetPosition(PickerMap);
        var v = PickerMap.Map.Navigator.Viewport;
        // Converts a pixel offset from the viewport centre into map units. For example, with Width
        // 800, Resolution 10 and CenterX 1000, a tap at X 500 gives 1000 + 100 × 10 = 2000.
        var mx = v.CenterX + (p.X - v.Width / 2.0) * v.Resolution;
        // The offset is subtracted because screen Y grows downward while Mercator Y grows
        // northward.
        var my = v.CenterY - (p.Y - v.Height / 2.0) * v.Resolution;
        var (lon, lat) = SphericalMercator.ToLonLat(mx, my);
        _vm.SetLocation(lat, lon);
    }

    private void Refresh(bool center)
    {
        // With no location, the pin layer is emptied rather than left showing a stale point.
        if (_vm is null || !_vm.HasLocation)
        {
            _pin.Features = [];
            _pin.DataHasChanged();
            return;
        }
        var (x, y) = SphericalMercator.FromLonLat(_vm.Longitude, _vm.Latitude);
        var pin = new PointFeature(new MPoint(x, y));
        pin.Styles.Add(new SymbolStyle
        {
            SymbolType = SymbolType.Ellipse,
            SymbolScale = 0.7,
            Fill = new Brush(Mapsui.Styles.Color.FromArgb(255, 47, 168, 189)),
            Outline = new Pen(Mapsui.Styles.Color.White, 4),
        });
        _pin.Features = [pin];
        _pin.DataHasChanged();
        if (center)
        {
            // Resolution 6 gives a closer view than the default of 40. The last argument animates
            // the move over 300 milliseconds.
            PickerMap.Map.Navigator.CenterOnAndZoomTo(new MPoint(x, y), 6, 300);
        }
        PickerMap.RefreshGraphics();
    }
}
