/*
 * Declares report queries. The courier, restaurant and courier-detail reports each require a
 * from/to DateOnly range. Bad-weather reporting first lists periods, then fetches couriers for one
 * chosen period id.
 */
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;

namespace ObreNia.Desktop.Services.Api;

public interface IReportsApi
{
    Task<ApiOutcome<List<CourierReportDto>>> GetCouriersAsync(DateOnly from, DateOnly to, CancellationToken ct = default);

    Task<ApiOutcome<List<RestaurantReportDto>>> GetRestaurantsAsync(DateOnly from, DateOnly to, CancellationToken ct = default);

    Task<ApiOutcome<List<CourierDetailReportDto>>> GetCourierDetailAsync(DateOnly from, DateOnly to, CancellationToken ct = default);

    Task<ApiOutcome<List<BadWeatherPeriodDto>>> GetBadWeatherReportAsync(CancellationToken ct = default);

    Task<ApiOutcome<List<BadWeatherCourierDto>>> GetBadWeatherCouriersAsync(Guid periodId, CancellationToken ct = default);
}
