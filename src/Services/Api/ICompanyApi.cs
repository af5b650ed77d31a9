using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;

namespace ObreNia.Desktop.Services.Api;

/// <summary>
/// Calls about the signed-in restaurant itself: profile, support phone, photo, credit balance and
/// metrics. The photo is read as raw bytes but uploaded as an UploadFile, so the two directions use
/// different shapes.
/// </summary>
public interface ICompanyApi
{
    /// <summary>اطلاعات رستوران.</summary>
    Task<ApiOutcome<CompanyDto>> GetCompanyAsync(CancellationToken ct = default);

    /// <summary>تغییر شماره تلفن پشتیبانی رستوران؛ شمارهٔ ذخیره‌شده را برمی‌گرداند.</summary>
    Task<ApiOutcome<string>> SetSupportPhoneAsync(string phone, CancellationToken ct = default);

    /// <summary>
    /// دریافت عکس رستوران.
    /// </summary>
    Task<ApiOutcome<byte[]>> GetPhotoAsync(CancellationToken ct = default);

    /// <summary>آپلود (یا جایگزینی) عکس رستوران.</summary>
    Task<ApiOutcome<bool>> UploadPhotoAsync(UploadFile file, CancellationToken ct = default);

    /// <summary>
    /// Removes the restaurant photo; the outcome reports only success or failure.
    /// </summary>
    Task<ApiOutcome<bool>> RemovePhotoAsync(CancellationToken ct = default);

    /// <summary>
    /// موجودی و تخفیف اعتبار رستوران.
    /// </summary>
    Task<ApiOutcome<CreditBalanceDto>> GetBalanceAsync(CancellationToken ct = default);

    /// <summary>
    /// آمار رستوران در بازهٔ <paramref name="days"/> روز گذشته.
    /// </summary>
    Task<ApiOutcome<RestaurantMetricsDto>> GetRestaurantMetricsAsync(int days, CancellationToken ct = default);
}
