/*
 * Declares notification calls: the full list, an unread count, the latest unread item (returned as
 * a nullable DTO), and a call that marks all notifications as seen.
 */
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;

namespace ObreNia.Desktop.Services.Api;

public interface INotificationsApi
{
    Task<ApiOutcome<List<NotificationDto>>> ListNotificationsAsync(CancellationToken ct = default);

    Task<ApiOutcome<int>> GetUnreadCountAsync(CancellationToken ct = default);

    Task<ApiOutcome<NotificationDto?>> GetLatestUnreadAsync(CancellationToken ct = default);

    Task<ApiOutcome<bool>> MarkAllSeenAsync(CancellationToken ct = default);
}
