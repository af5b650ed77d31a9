/*
 * Assigns one or several orders to a single courier through the same dialog. The constructor sets
 * IsMany when more than one order is passed, builds the texts from it, and starts loading active
 * couriers without awaiting them. SubmitAsync sends one single or bulk reassign request through
 * ConfirmRetry, which also receives the "capacity_exceeded" code and the texts for the capacity
 * prompt.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.Services.UI;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>
/// ToString returns Label, so controls that show items by their string form display the name and
/// phone text.
/// </summary>
public sealed record CourierOption(Guid Id, string Label)
{
    public override string ToString() => Label;
}

/// <summary>
/// OrderId goes to the API and Title appears in the single-order subtitle; Detail is not read in
/// this class.
/// </summary>
public sealed record AssignSummary(Guid OrderId, string Title, string Detail);

/// <summary>
/// Kuryeye atama / değiştirme diyalogu. Hem tekli hem toplu atama aynı
/// diyalogla yapılır: birden fazla sipariş seçildiğinde seçilen tüm
/// siparişler aynı kuryeye atanır.
/// </summary>
public sealed partial class AssignCourierDialogViewModel : DialogViewModel
{
    private readonly AppServices _services;
    private readonly IReadOnlyList<AssignSummary> _orders;

    [ObservableProperty] private CourierOption? _selectedCourier;
    [ObservableProperty] private List<CourierOption> _couriers = new();

    public AssignCourierDialogViewModel(AppServices services, IReadOnlyList<AssignSummary> orders, string? currentCourier = null)
    {
        _services = services;
        _orders = orders;
        // The orders list must not be empty: with zero orders IsMany is false and orders[0]
        // throws.
        IsMany = orders.Count > 1;
        Title = IsMany ? "Toplu Kurye Atama" : "Kurye Ata / Değiştir";
        Subtitle = IsMany
            ? $"{orders.Count} sipariş seçildi — adres kısıtı olmaksızın seçilen kuryeye atanır"
            : orders[0].Title + (string.IsNullOrWhiteSpace(currentCourier) ? "" : " — mevcut kurye: " + currentCourier);
        PrimaryText = IsMany ? $"Seçilenleri Ata ({orders.Count})" : "Kuryeyi Ata";
        PrimaryCommand = new AsyncRelayCommand(SubmitAsync);
        Orders = orders.ToList();
        _ = LoadCouriersAsync();
    }

    public override double DialogWidth => 600;

    public bool IsMany { get; }
    public List<AssignSummary> Orders { get; }

    private async Task LoadCouriersAsync()
    {
        var outcome = await _services.Api.ListCouriersAsync();
        if (!outcome.IsSuccess)
        {
            Error = outcome.Error;
            return;
        }
        // Turkish culture with case ignored, so names with letters such as I/ı and İ/i sort in
        // Turkish order.
        var culture = CultureInfo.GetCultureInfo("tr-TR");
        // A new list is assigned instead of changing the old one, so the generated setter raises
        // the change notification.
        Couriers = outcome.Value!
            .Where(c => c.Status == (int)CourierStatus.Active)
            .OrderBy(c => c.FullName, StringComparer.Create(culture, ignoreCase: true))
            .Select(c => new CourierOption(c.Id, c.FullName + " — " + Format.Phone(c.Phone)))
            .ToList();
    }

    private async Task SubmitAsync()
    {
        Error = null;
        if (SelectedCourier is null) { Error = "Kurye seçin."; return; }
        IsBusy = true;
        try
        {
            // Read once into a local, so changing the selection while the request runs does not
            // change the courier it sends.
            var courierId = SelectedCourier.Id;
            // The request is a delegate over the allow flag so ConfirmRetry decides the value
            // passed to the API.
            var outcome = await ConfirmRetry.RunAsync(
                _services.Dialogs,
                allow => IsMany
                    ? _services.Api.ReassignManyAsync(courierId, _orders.Select(o => o.OrderId).ToList(), allow)
                    : _services.Api.ReassignAsync(_orders[0].OrderId, courierId, allow),
                "capacity_exceeded", "Kapasite aşımı", "Yine de ata", "Vazgeç");
            // Declining the capacity prompt returns quietly: no error is shown and the dialog
            // stays open.
            if (outcome.Code == ConfirmRetry.Declined) return;
            if (!outcome.IsSuccess)
            {
                Error = outcome.Error;
                return;
            }
            _services.Toasts.Success("Başarılı", outcome.Message ?? "Kurye atandı.");
            Close(true);
        }
        finally { IsBusy = false; }
    }
}
