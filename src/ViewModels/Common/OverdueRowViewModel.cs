/*
 * Shows one overdue order and reuses the ordinary row logic for its actions. The constructor
 * builds an OrderRowViewModel from the overdue record and fills the fields the record lacks with
 * fixed literals. The Deliver and Assign commands hand that inner row to the shared OrderActions
 * delegates. Courier contact and location texts come straight from the record, with fallback
 * wording when values are missing.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;

namespace ObreNia.Desktop.ViewModels.Common;

/// <summary>
/// Geciken bir siparişin tablo satırı.
/// </summary>
public sealed partial class OverdueRowViewModel : ViewModelBase
{
    public ObreNia.Desktop.Models.Api.OverdueOrderDto Order { get; }
    private readonly OrderActions? _actions;
    private readonly OrderRowViewModel _asRow;

    [ObservableProperty]
    private bool _isSelected;

    public OverdueRowViewModel(ObreNia.Desktop.Models.Api.OverdueOrderDto order, OrderActions actions)
    {
        Order = order;
        _actions = actions;
        // The inner row is built once, so its flags reflect the record as it was at construction.
        _asRow = new OrderRowViewModel(
            new ObreNia.Desktop.Models.Api.OrderListItemDto(order.OrderId, order.OrderNumber, order.RestaurantName, order.Status, 0, 0, order.CourierId, order.CourierName, true, order.CreatedAtUtc, order.CustomerName, order.DeliveryAddressText, null, true, order.RestaurantId, order.HasLogo, null, order.OrderGroupId, order.OrderGroupStatus, false),
            actions);
    }

    public System.Guid Id => Order.OrderId;

    public string DurationText => Format.Duration(Order.OverdueMinutes);

    public string StatusText => TurkishLabels.OrderStatus(Order.Status);

    public string RestaurantInitial => string.IsNullOrWhiteSpace(Order.RestaurantName) ? "?" : Order.RestaurantName[..1].ToUpperInvariant();

    public bool HasCourier => Order.CourierId is not null;
    public bool NoCourier => !HasCourier;
    public bool AwaitingCredit => Order.AwaitingCredit;

    public string CourierName => Order.CourierName ?? "";

    /// <summary>
    /// Format.Phone is only reached for non-blank numbers, which is why the null-forgiving operator
    /// holds.
    /// </summary>
    public string CourierPhone => string.IsNullOrWhiteSpace(Order.CourierPhone) ? "Telefon kayıtlı değil" : Format.Phone(Order.CourierPhone!);

    /// <summary>Zaten atanmışken etiket "Kurye Değiştir"e döner.</summary>
    public string AssignText => HasCourier ? "Kurye Değiştir" : "Kurye Ata";

    public string LocationText => Order.CourierLocationText ?? "Konum alınamadı";
    /// <summary>
    /// A missing timestamp gives an empty age and is never stale. A location recorded 11 minutes
    /// ago is stale, but one exactly 10 minutes old is not, because the check is strictly greater.
    /// </summary>
    public string LocationAge => Order.CourierLocationAtUtc is { } at ? Format.Age(at) : "";
    /// <summary>Konum var ama 10 dakikadan eski.</summary>
    public bool LocationStale => Order.CourierLocationAtUtc is { } at && DateTimeOffset.UtcNow - at > System.TimeSpan.FromMinutes(10);

    public OrderRowViewModel AsRow => _asRow;

    /// <summary>
    /// Handlers receive the inner OrderRowViewModel, not this object, so one handler set serves
    /// both row types; a missing delegate completes at once.
    /// </summary>
    [RelayCommand]
    private Task Deliver() => _actions?.Delivered?.Invoke(_asRow) ?? Task.CompletedTask;

    [RelayCommand]
    private Task Assign() => _actions?.Assign?.Invoke(_asRow) ?? Task.CompletedTask;
}
