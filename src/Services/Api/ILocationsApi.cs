/*
 * Declares lookups for a three-level location hierarchy plus an activity list. Districts take a
 * province id and localities take a district id, so each lower level is loaded with an id from the
 * level above.
 */
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;

namespace ObreNia.Desktop.Services.Api;

public interface ILocationsApi
{
    Task<ApiOutcome<List<LocationOptionDto>>> GetProvincesAsync(CancellationToken ct = default);

    Task<ApiOutcome<List<LocationOptionDto>>> GetDistrictsAsync(int provinceId, CancellationToken ct = default);

    Task<ApiOutcome<List<LocationOptionDto>>> GetLocalitiesAsync(int districtId, CancellationToken ct = default);

    Task<ApiOutcome<List<ActivityOptionDto>>> GetActivitiesAsync(CancellationToken ct = default);
}
