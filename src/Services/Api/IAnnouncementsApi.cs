using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;

namespace ObreNia.Desktop.Services.Api;

/// <summary>
/// Client calls for courier announcements. Every call returns an ApiOutcome rather than the bare
/// value, so callers check that outcome before using the data; each accepts an optional
/// cancellation token.
/// </summary>
public interface IAnnouncementsApi
{
    /// <summary>
    /// اعلان‌های فعالی که این رستوران هنوز ندیده.
    /// </summary>
    Task<ApiOutcome<List<AnnouncementDto>>> GetPendingAsync(CancellationToken ct = default);

    /// <summary>
    /// ثبت دیده‌شدن اعلان‌ها.
    /// </summary>
    Task<ApiOutcome<bool>> MarkSeenAsync(IReadOnlyList<Guid> ids, CancellationToken ct = default);

    /// <summary>
    /// دانلود عکس یک اعلان.
    /// </summary>
    Task<ApiOutcome<DownloadedFile>> DownloadImageAsync(Guid id, CancellationToken ct = default);

    /// <summary>فهرست صفحه‌بندی‌شدهٔ اعلان‌ها.</summary>
    Task<ApiOutcome<PagedDto<AnnouncementListItemDto>>> ListAnnouncementsAsync(int page = 1, CancellationToken ct = default);

    /// <summary>ایجاد اعلان برای همهٔ پیک‌ها یا پیک‌های انتخاب‌شده، با عکس اختیاری.</summary>
    Task<ApiOutcome<bool>> CreateAnnouncementAsync(string title, string body, bool allCouriers, IReadOnlyList<Guid> courierIds, UploadFile image, CancellationToken ct = default);
}
