/*
 * Collects per-row order action handlers as optional delegates. Also provides a shared flow that
 * dissolves an order group after confirmation, calls the API and reports the outcome through
 * toasts. The dissolve flow returns true only when the API call succeeds.
 */
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Services.Api;

namespace ObreNia.Desktop.ViewModels.Common;

/// <summary>
/// Tek sipariş satırı üzerindeki eylemlerin stratejileri.
/// </summary>
public sealed class OrderActions
{
    public Func<OrderRowViewModel, Task>? Detail          { get; init; }
    public Func<OrderRowViewModel, Task>? Assign          { get; init; }
    public Func<OrderRowViewModel, Task>? MarkPrepared    { get; init; }
    public Func<OrderRowViewModel, Task>? Arrived         { get; init; }
    public Func<OrderRowViewModel, Task>? PickedUp        { get; init; }
    public Func<OrderRowViewModel, Task>? Delivered       { get; init; }
    public Func<OrderRowViewModel, Task>? Cancel          { get; init; }
    public Func<OrderRowViewModel, Task>? DissolveGroup   { get; init; }
}

/// <summary>Çoklu sipariş çözme ortak eylem.</summary>
public static class OrderGroupActions
{
    public static async Task<bool> DissolveAsync(AppServices services, OrderRowViewModel row)
    {
        // Rows without an OrderGroupId return false before any dialog is shown or any API call is
        // made.
        if (row.Order.OrderGroupId is not { } groupId) return false;
        if (!await services.Dialogs.ConfirmAsync("Çoklu sipariş çözülsün mü?",
                "Siparişler tek tek dağıtılacak.", "Çöz", "Vazgeç", destructive: false))
            return false;

        var result = await services.Api.DissolveOrderGroupAsync(groupId);
        // A failed result shows an error toast with the API's error text and returns false.
        if (!result.IsSuccess)
        {
            services.Toasts.Error("İşlem tamamlanamadı", result.Error);
            return false;
        }
        // Uses the API's message when present, otherwise a fixed success text.
        services.Toasts.Success("Başarılı", result.Message ?? "Çoklu sipariş çözüldü.");
        return true;
    }
}
