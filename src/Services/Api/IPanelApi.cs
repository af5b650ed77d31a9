/*
 * Combines the twelve area interfaces into one disposable client contract, adding only an IsDemo
 * flag.
 */
namespace ObreNia.Desktop.Services.Api;

public interface IPanelApi : IAuthApi, ICompanyApi, ITrackingApi, INotificationsApi, IAnnouncementsApi,
    ICouriersApi, IRestaurantsApi, ILocationsApi, IOrdersApi, IPricingApi, IWalletApi, IReportsApi, IDisposable
{
    bool IsDemo { get; }
}
