/*
 * Turns one order list record into a display row. The constructor computes the date, time,
 * provider, total, short courier name and a space-joined search string once. Status, hold and
 * action flags are worked out from the record again on every read. CreateRows builds rows for a
 * whole list and gives every waiting member of an open group the latest hold deadline in that
 * group. HoldRemaining reads the clock, so the countdown only changes on screen when RefreshHold
 * raises change notifications. Each command passes the row to an optional delegate on OrderActions
 * and finishes at once when none is set.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;

namespace ObreNia.Desktop.ViewModels.Common;

/// <summary>
/// Tek bir siparişin tablo satırı (tarih biçimlendirme, arama metni burada hesaplanır).
/// </summary>
public sealed partial class OrderRowViewModel : ViewModelBase
{
    public ObreNia.Desktop.Models.Api.OrderListItemDto Order { get; }

    private readonly OrderActions? _actions;
    /// <summary>
    /// Latest hold deadline of the row's open group, supplied by CreateRows; null for rows built
    /// directly or not in a qualifying group.
    /// </summary>
    private readonly DateTimeOffset? _groupHoldUntil;

    [ObservableProperty]
    private bool _isSelected;

    public OrderRowViewModel(ObreNia.Desktop.Models.Api.OrderListItemDto order, OrderActions? actions = null, DateTimeOffset? groupHoldUntil = null)
    {
        Order = order;
        _actions = actions;
        _groupHoldUntil = groupHoldUntil;
        DateText = Format.DateText(order.CreatedAtUtc);
        TimeText = Format.Time(order.CreatedAtUtc);
        ProviderText = TurkishLabels.Provider(order.Provider);
        TotalText = Format.Money(order.OrderTotal);
        CourierShort = ShortName(order.CourierName);
        // string.Join writes null fields as empty text, so missing names only leave extra spaces
        // in the search string.
        SearchText = string.Join(' ', order.OrderNumber, order.CustomerName, order.RestaurantName, order.CourierName, order.DeliveryAddressText, order.ProductsText);
    }

    /// <summary>
    /// Satırları oluşturur; açık gruptaki bekleyen siparişler grubun en geç bekleme süresini paylaşır.
    /// </summary>
    public static List<OrderRowViewModel> CreateRows(IEnumerable<ObreNia.Desktop.Models.Api.OrderListItemDto> orders, OrderActions? actions = null)
    {
        var list = orders.ToList();
        // Only open-group members that are dispatch-ready, have no courier and have a deadline are
        // counted. If a group's members wait until 12:00 and 12:05, the dictionary holds 12:05 for
        // that group id.
        var groupHolds = list
            .Where(o => IsOpenGroupMember(o) && o is { DispatchReady: true, AssignedCourierId: null } && o.DispatchNotBeforeUtc.HasValue)
            .GroupBy(o => o.OrderGroupId!.Value)
            .ToDictionary(g => g.Key, g => g.Max(o => o.DispatchNotBeforeUtc!.Value));
        // Rows outside an open group, or whose group had no qualifying member, get null and fall
        // back to their own deadline.
        return list.Select(o => new OrderRowViewModel(o, actions, IsOpenGroupMember(o) && o.OrderGroupId is { } gid && groupHolds.TryGetValue(gid, out var h) ? h : null)).ToList();
    }

    public TimeSpan? HoldRemaining
    {
        get
        {
            if (Order is not { DispatchReady: true, AssignedCourierId: null })
            {
                return null;
            }
            // The group deadline is used when the order has none or when the group's is later.
            // With its own deadline at 12:00 and the group's at 12:05, a read at 12:01 gives 4
            // minutes. A deadline that has passed or is missing gives null, which ends the hold.
            var until = _groupHoldUntil is { } g && (Order.DispatchNotBeforeUtc is not { } d || g > d) ? g : Order.DispatchNotBeforeUtc;
            return until is { } u && u > DateTimeOffset.UtcNow ? u - DateTimeOffset.UtcNow : null;
        }
    }

    /// <summary>
    /// Seconds are rounded up before splitting into minutes and seconds, so 65.2 s shows as 1:06
    /// and 0.3 s as 0:01. An active hold therefore never shows 0:00.
    /// </summary>
    public string StatusText => HoldRemaining is { } r
        ? $"Bekleme: {(int)Math.Ceiling(r.TotalSeconds) / 60}:{(int)Math.Ceiling(r.TotalSeconds) % 60:00}"
        : TurkishLabels.OrderStatus(Order.Status);

    /// <summary>
    /// Notifies the clock-dependent properties so bindings read them again; the texts cached in the
    /// constructor are not recomputed.
    /// </summary>
    public void RefreshHold()
    {
        OnPropertyChanged(nameof(StatusText));
        OnPropertyChanged(nameof(IsHeld));
        OnPropertyChanged(nameof(IsWarning));
        OnPropertyChanged(nameof(IsInfo));
    }

    public bool AwaitingCredit => Order.AwaitingCredit;

    public bool IsHeld => HoldRemaining is not null;

    public bool HasCourier => Order.AssignedCourierId is not null;

    /// <summary>A member of a multi-order group that is still open (1) or on offer (2).</summary>
    public static bool IsOpenGroupMember(ObreNia.Desktop.Models.Api.OrderListItemDto o) =>
        o.OrderGroupId is not null && o.OrderGroupStatus is 1 or 2;

    public bool HasGroupBadge => IsOpenGroupMember(Order);

    public string GroupBadgeText => HasGroupBadge
        ? (Order.OrderGroupStatus is 2 ? "Çoklu sipariş · teklifte" : "Çoklu sipariş")
        : "";

    /// <summary>
    /// Takes the first four hex digits of the group id in upper case, so every row of one group
    /// shows the same short label.
    /// </summary>
    public string GroupLabel => Order.OrderGroupId is { } id && HasGroupBadge
        ? $"Grup {id.ToString("N")[..4].ToUpperInvariant()}"
        : "";

    /// <summary>
    /// Dissolving is enabled only for group status 1, while ShowDissolveGroup keeps the button
    /// visible for status 2 as well, where the command stays disabled.
    /// </summary>
    public bool CanDissolveGroup => Order.OrderGroupId is not null && Order.OrderGroupStatus is 1;
    public bool ShowDissolveGroup => HasGroupBadge;

    [RelayCommand(CanExecute = nameof(CanDissolveGroup))]
    private Task DissolveGroup() => _actions?.DissolveGroup?.Invoke(this) ?? Task.CompletedTask;

    public System.Guid Id => Order.OrderId;
    public string DateText { get; }
    public string TimeText { get; }
    public string ProviderText { get; }
    public string TotalText { get; }
    public string CourierShort { get; }
    public string SearchText { get; }

    public string RestaurantInitial => string.IsNullOrWhiteSpace(Order.RestaurantName) ? "?" : Order.RestaurantName[..1].ToUpperInvariant();

    public bool IsSuccess => Order.Status == 6;
    public bool IsDanger => Order.Status == 7;
    /// <summary>
    /// A held row is a warning whatever its status, and IsInfo excludes held rows, so a status 3
    /// row changes style when a hold starts or ends.
    /// </summary>
    public bool IsWarning => Order.Status is 1 or 2 or 4 or 5 or 8 || IsHeld;
    public bool IsInfo => Order.Status == 3 && !IsHeld;
    public bool IsTerminal => Order.Status is 6 or 7;

    public bool CanAssign => Order.Status is >= 1 and <= 3
                             && Order.DispatchReady && !HasCourier;

    /// <summary>Kurye atanmış ve sipariş kapanmamış (teslim/iptal değil).</summary>
    public bool CanReassign => HasCourier && !IsTerminal;

    public bool ShowAssign => CanAssign || CanReassign;

    public string AssignText => HasCourier ? "Kurye Değiştir" : "Kurye Ata";

    public bool CanMarkPrepared => !HasCourier && !Order.RestaurantPrepared
                                   && Order.Status is >= 1 and <= 3
                                   && Order.Provider != 4;

    public bool CanArrive => HasCourier && Order.Status == 4;
    public bool CanPickUp => HasCourier && Order.Status == 8;
    public bool CanDeliver => HasCourier && Order.Status == 5;

    /// <summary>
    /// Matches statuses 1 through 4 plus 8; IsCancel's CanExecute uses this same value.
    /// </summary>
    public bool CanCancel => Order.Status is >= 1 and <= 4 or 8;

    public bool HasActions => ShowDissolveGroup || ShowAssign || CanMarkPrepared || CanArrive || CanPickUp || CanDeliver || CanCancel;
    public bool NoActions => !HasActions;

    [RelayCommand]
    private Task Detail() => _actions?.Detail?.Invoke(this) ?? Task.CompletedTask;
    [RelayCommand]
    private Task Assign() => _actions?.Assign?.Invoke(this) ?? Task.CompletedTask;
    [RelayCommand]
    private Task MarkPrepared() => _actions?.MarkPrepared?.Invoke(this) ?? Task.CompletedTask;
    [RelayCommand]
    private Task Arrived() => _actions?.Arrived?.Invoke(this) ?? Task.CompletedTask;
    [RelayCommand]
    private Task PickedUp() => _actions?.PickedUp?.Invoke(this) ?? Task.CompletedTask;
    [RelayCommand]
    private Task Delivered() => _actions?.Delivered?.Invoke(this) ?? Task.CompletedTask;
    [RelayCommand(CanExecute = nameof(CanCancel))]
    private Task Cancel() => _actions?.Cancel?.Invoke(this) ?? Task.CompletedTask;

    /// <summary>"Ad Soyad" → "Ad S.".</summary>
    public static string ShortName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return "—";
        }
        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Keeps the first word and the initial of the last one and drops any middle words: "a b c"
        // gives "a c.". A single word is returned unchanged.
        return parts.Length >= 2 ? $"{parts[0]} {parts[^1][0]}." : parts[0];
    }
}
