namespace ObreNia.Desktop.ViewModels.Dialogs;

using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.ViewModels.Common;

public sealed class OrderDetailDialogViewModel : DialogContentBase {
    public OrderRowViewModel Row { get; init; } = null!;
    /// <summary>
    /// Reads through Row, so Row must be set at init; the null! default would throw here.
    /// </summary>
    public OrderListItemDto Order => Row.Order;

    /// <summary>
    /// A dash or placeholder text stands in for a missing address or courier.
    /// </summary>
    public string CustomerText => Order.DeliveryAddressText ?? "—";
    public string CourierText => Row.CourierName ?? "Henüz yok";
    public List<string> Products { get; } = [];
}
