using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>
/// Sipariş detay penceresi. Veri zaten listede yüklü olduğu için ayrı bir uç nokta çağrılmaz;
/// satır görselleştirmesi <see cref="OrderRowViewModel"/> üzerinden yapılır.
/// </summary>
public sealed class OrderDetailDialogViewModel : DialogViewModel
{
    public OrderDetailDialogViewModel(OrderRowViewModel row)
    {
        Row = row;
        Title = "Sipariş Detayı";
        Subtitle = row.Order.OrderNumber + " · " + row.ProviderText + " kanalı";
        PrimaryText = "Kapat";
        SecondaryText = null;
        PrimaryCommand = new RelayCommand(() => Close(true));
        // ProductsText is split on ", " with empty entries dropped; null or empty gives an empty
        // list.
        Products = (row.Order.ProductsText ?? "").Split(", ", StringSplitOptions.RemoveEmptyEntries).ToList();
    }

    public OrderRowViewModel Row { get; }

    public OrderListItemDto Order => Row.Order;

    public List<string> Products { get; }

    public string CourierText => Row.Order.CourierName ?? "Henüz atanmadı";

    /// <summary>
    /// Whitespace-only names also show "—".
    /// </summary>
    public string CustomerText => string.IsNullOrWhiteSpace(Row.Order.CustomerName) ? "—" : Row.Order.CustomerName!;
}
