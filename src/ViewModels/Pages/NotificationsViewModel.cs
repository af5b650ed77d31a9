/*
 * Defines the notifications page and its list rows. Each notification from the API is wrapped in a
 * row that exposes display text and one search string, and the rows are loaded newest first into a
 * table. Activating the page subscribes once to the unread-count event, loads the list, and, only
 * if loading succeeded, marks everything seen on the server and broadcasts a count of zero. While
 * the page is subscribed, a positive count triggers a reload. Deactivating the page removes the
 * subscription.
 */
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Pages;

/// <summary>Liste satırı — kaza / gecikme olayları.</summary>
public sealed class NotificationRowViewModel
{
    public NotificationRowViewModel(NotificationDto notification) => Notification = notification;

    public NotificationDto Notification { get; }

    public string Title => Notification.Title;
    public string CourierText => string.IsNullOrWhiteSpace(Notification.CourierName) ? "—" : Notification.CourierName!;
    /// <summary>
    /// This is evaluated on every read. A notification created 11 hours ago is recent; one created
    /// 13 hours ago is not.
    /// </summary>
    public bool IsRecent => DateTimeOffset.UtcNow - Notification.CreatedAtUtc < TimeSpan.FromHours(12);
    public string Body => Notification.Body;
    public string DateText => Services.Format.DateTime(Notification.CreatedAtUtc);
    /// <summary>
    /// A null courier name joins as an empty part, which leaves a double space between title and
    /// body.
    /// </summary>
    public string SearchText => string.Join(' ', Notification.Title, Notification.CourierName, Notification.Body);
}

/// <summary>
/// Bildirimler — <c>GET /api/notifications</c>. Açılınca liste yenilenir
/// ve tüm bildirimler görüldü olarak işaretlenir.
/// </summary>
public sealed partial class NotificationsViewModel : PageViewModel
{
    /// <summary>
    /// Keeps repeated activations from attaching the handler twice, since each added handler would
    /// fire separately.
    /// </summary>
    private bool _subscribed;

    public NotificationsViewModel(AppServices services) : base(services)
    {
        Table = new TableViewModel<NotificationRowViewModel>(row => row.SearchText, 10);
    }

    public override string Title => "Bildirimler";
    public override string Description => "Kuryelerinizden gelen olay bildirimleri (kaza, geciken sipariş)";

    public TableViewModel<NotificationRowViewModel> Table { get; }

    public override async Task ActivateAsync()
    {
        // Sayfa açıkken yeni bir bildirim gelirse liste anında yenilenir; sayfa kapanınca abonelik bırakılır.
        if (!_subscribed)
        {
            _subscribed = true;
            Services.Events.UnreadNotificationsChanged += OnUnreadChanged;
        }

        await LoadAsync(async () =>
        {
            var outcome = await Services.Api.ListNotificationsAsync();
            if (!outcome.IsSuccess) return outcome.Error;
            // The list is sorted by creation time, newest first, before it replaces the table
            // contents.
            Table.SetItems(outcome.Value!.OrderByDescending(x => x.CreatedAtUtc).Select(x => new NotificationRowViewModel(x)));
            return null;
        });

        // Liste okunduktan sonra sunucudaki sayaç sıfırlanır.
        if (!HasError) await MarkSeenSilentlyAsync();
    }

    public override void Deactivate()
    {
        if (!_subscribed) return;
        _subscribed = false;
        Services.Events.UnreadNotificationsChanged -= OnUnreadChanged;
    }

    private async Task MarkSeenSilentlyAsync()
    {
        var outcome = await Services.Api.MarkAllSeenAsync();
        // The zero is broadcast only after the server confirms the change. A failed request stays
        // silent and shows no error.
        if (outcome.IsSuccess) Services.Events.RaiseUnreadNotifications(0);
    }

    private void OnUnreadChanged(int count)
    {
        // The zero this page raises after marking items seen is ignored here, so marking seen
        // cannot start a reload loop. The reload is not awaited.
        if (count > 0) _ = ActivateAsync();
    }

    [RelayCommand]
    private async Task MarkAllSeenAsync()
    {
        var outcome = await Services.Api.MarkAllSeenAsync();
        // Returns early when Check rejects the outcome, so neither the toast nor the zero
        // broadcast happens.
        if (!Check(outcome, true)) return;
        Services.Toasts.Success("Başarılı", "Bildirimler görüldü olarak işaretlendi.");
        Services.Events.RaiseUnreadNotifications(0);
    }

    [RelayCommand]
    private void GoToOrders() => Services.NavigateTo?.Invoke("orders");
}
