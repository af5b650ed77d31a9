/*
 * Tests the tracking page's state filters and text search over the demo couriers, and checks that
 * a click on a map marker selects its courier after the map view was detached and reattached.
 * Further tests cover the home page's demo figures and closing a store's pool through the pool
 * dialog, with the change read back from the API. Pages are built by PageFactory from a key and
 * services from Demo.Services(), and each test creates its own.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Mapsui;
using Mapsui.Projections;
using Mapsui.UI.Avalonia;
using ObreNia.Desktop.ViewModels;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.ViewModels.Dialogs;
using ObreNia.Desktop.ViewModels.Pages;
using ObreNia.Desktop.Views;

namespace ObreNia.Desktop.Tests;

public class TrackingHomeTests
{
    private static async Task<TrackingViewModel> LoadedTracking()
    {
        // The cast fails unless the "tracking" key yields a TrackingViewModel. The refresh loads
        // the couriers, so Visible is filled before any assertion.
        var vm = (TrackingViewModel)PageFactory.Create("tracking", Demo.Services());
        await vm.RefreshNowCommand.ExecuteAsync(null);
        return vm;
    }

    [AvaloniaFact]
    public async Task Tracking_filters_by_state_and_searches_name_order_and_store()
    {
        using var vm = await LoadedTracking();
        Assert.Equal(8, vm.Visible.Count);

        // Under the demo data, the default filter shows eight couriers, Busy leaves four, and
        // every one of them must report IsBusy.
        vm.SetFilterCommand.Execute(CourierFilter.Busy);
        Assert.Equal(4, vm.Visible.Count);
        Assert.All(vm.Visible, c => Assert.True(c.IsBusy));
        vm.SetFilterCommand.Execute(CourierFilter.Offline);
        Assert.Equal("Hasan Şahin", Assert.Single(vm.Visible).Name);
        vm.SetFilterCommand.Execute(CourierFilter.All);

        // The search covers the name, an order code and a store name, ignoring case and
        // diacritics: "ayse" and "SAHIN" are typed without the Turkish letters the names contain.
        vm.Search = "selin";
        Assert.Equal("Selin Arslan", Assert.Single(vm.Visible).Name);
        vm.Search = "ayse";
        Assert.Equal("Ayşe Demir", Assert.Single(vm.Visible).Name);
        vm.Search = "SAHIN";
        Assert.Equal("Hasan Şahin", Assert.Single(vm.Visible).Name);
        vm.Search = "TT-48220";
        Assert.Equal("Mert Yıldız", Assert.Single(vm.Visible).Name);
        vm.Search = "kebapçı";
        Assert.Equal("Ayşe Demir", Assert.Single(vm.Visible).Name);
        vm.Search = "yok böyle biri";
        // A term that matches nothing must set IsEmpty, which the map test below also uses to
        // start with no markers.
        Assert.True(vm.IsEmpty);
    }

    [AvaloniaFact]
    public async Task A_click_on_a_courier_marker_selects_that_courier_also_after_the_map_was_away()
    {
        using var vm = await LoadedTracking();
        // The view is shown with no markers, then taken out of the window and put back before the
        // search is cleared. Markers therefore return while the view is reattached, which is the
        // case the click must still handle.
        vm.Search = "yok böyle biri";
        var view = new CourierMapView { DataContext = vm };
        var window = new Window { Width = 1000, Height = 700, Content = view };
        window.Show();
        window.Content = null;
        window.Content = view;
        vm.Search = "";
        var courier = vm.Visible.First(c => c.Name == "Burak Çelik");
        var map = view.FindControl<MapControl>("MapView")!;
        // The courier's longitude and latitude are converted to spherical Mercator, the map's
        // coordinates, and centred at resolution 2 so its marker sits under the map centre.
        // RunJobs then lets the navigation apply before the click.
        var (x, y) = SphericalMercator.FromLonLat(courier.Location.Longitude, courier.Location.Latitude);
        map.Map.Navigator.CenterOnAndZoomTo(new MPoint(x, y), 2);
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();

        // The map centre, converted to window coordinates, is where the marker now lies.
        var centre = map.TranslatePoint(new Point(map.Bounds.Width / 2, map.Bounds.Height / 2), window)!.Value;
        window.MouseDown(centre, MouseButton.Left);
        window.MouseUp(centre, MouseButton.Left);

        Assert.Same(courier, vm.Selected);
        window.Close();
    }

    [AvaloniaFact]
    public async Task Home_shows_the_demo_figures()
    {
        using var home = (HomeViewModel)PageFactory.Create("home", Demo.Services());
        await home.ActivateAsync();

        Assert.Null(home.ErrorMessage);
        // Figures use Turkish formatting, with a dot for thousands and a comma for decimals.
        Assert.Equal("1.248,50", home.CreditText);
        Assert.Equal("76", home.DeliveredText);
        Assert.Equal("6", home.CouriersText);
        Assert.Equal("4 görevde · 8 haritada", home.CouriersCaption);
        Assert.Equal("Listelenen son 14 kayıttan", home.OrdersCaption);
        Assert.Equal("5 atanmamış · 5 atanmış · 4 tamamlanan/iptal", home.PoolSummary);
        // The orders table shows 10 rows, while the caption counts the 14 records listed.
        Assert.Equal(10, home.Orders.Rows.Count);
        Assert.Equal(5, home.StorePerformance.Count);
        Assert.Equal(1.0, home.CourierPerformance[0].Fraction);
    }

    [AvaloniaFact]
    public async Task Closing_a_store_pool_reaches_the_api_and_shows_when_reopened()
    {
        var services = Demo.Services();
        using var home = (HomeViewModel)PageFactory.Create("home", services);

        // The pool command is not awaited here because it finishes only when its dialog closes.
        // The dialog is read from Dialogs.Current, and LoadTask is awaited before Stores is read.
        var first = home.OpenPoolCommand.ExecuteAsync(null);
        var pool = Assert.IsType<PoolDialogViewModel>(services.Dialogs.Current);
        await pool.LoadTask;
        var store = pool.Stores.First(s => s.IsOpen);
        // Toggling opens a confirm dialog on top of the pool. Running its primary command lets the
        // toggle finish, and Cancel then closes the pool so the first command completes.
        var toggle = pool.ToggleCommand.ExecuteAsync(store);
        Assert.IsType<ConfirmDialogViewModel>(services.Dialogs.Current).PrimaryCommand!.Execute(null);
        await toggle;
        Assert.False(store.IsOpen);
        pool.CancelCommand.Execute(null);
        await first;

        _ = home.OpenPoolCommand.ExecuteAsync(null);
        var again = Assert.IsType<PoolDialogViewModel>(services.Dialogs.Current);
        await again.LoadTask;
        // A second opening reloads the stores, and the store must show as closed. The API record
        // must have AutoDispatchEnabled off, so closing a pool reaches the restaurant's
        // auto-dispatch setting.
        Assert.True(again.Stores.Single(s => s.Name == store.Name).IsClosed);
        var stored = await services.Api.ListRestaurantsAsync();
        Assert.False(stored.Value.Single(r => r.BusinessName == store.Name).AutoDispatchEnabled);
    }
}
