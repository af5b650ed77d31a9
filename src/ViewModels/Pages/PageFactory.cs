/*
 * Maps a navigation key to a new page view model that shares the given AppServices, building a
 * fresh instance on each call. Any key not listed falls back to a placeholder page that shows the
 * key as its title.
 */
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Pages;

public static class PageFactory
{
    /// <summary>
    /// Keys are matched as exact, case-sensitive strings, so "Home" would produce a placeholder
    /// page.
    /// </summary>
    public static PageViewModel Create(string key, AppServices services) => key switch
    {
        "home" => new HomeViewModel(services),
        "tracking" => new TrackingViewModel(services),
        "couriers" => new CouriersViewModel(services),
        "regions" => new RegionsViewModel(services),
        "restaurants" => new RestaurantsViewModel(services),
        "orders" => new OrdersViewModel(services),
        "wallet" => new WalletViewModel(services),
        "report-earnings" => new EarningsReportViewModel(services),
        "report-restaurants" => new RestaurantReportViewModel(services),
        "report-couriers" => new CourierReportViewModel(services),
        "report-weather" => new WeatherReportViewModel(services),
        "notifications" => new NotificationsViewModel(services),
        "profile" => new ProfileViewModel(services),
        "announcements" => new AnnouncementsViewModel(services),
        _ => new PlaceholderPageViewModel(services, key)
    };
}

public sealed class PlaceholderPageViewModel : PageViewModel
{
    private readonly string _key;

    public PlaceholderPageViewModel(AppServices services, string key) : base(services) => _key = key;

    /// <summary>
    /// The raw key is shown unchanged, for example "settings".
    /// </summary>
    public override string Title => _key;

    public override string Description => "Bu ekran hazırlanıyor.";
}
