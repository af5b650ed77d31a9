/*
 * Runs the dialog for turning two or more selected orders into one multi-order, either assigned to
 * a chosen courier or created without one. The constructor wires the primary button to courier
 * assignment and the tertiary button to courier-less creation, and starts loading the courier list
 * without waiting for it. Both actions clear Error, require at least two orders, hold IsBusy in
 * try/finally and send the order ids from _orders. Their results go through FinishAsync, which
 * stays silent on a declined confirmation, shows the error on failure, or shows a toast and closes
 * on success.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.UI;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Dialogs;

public sealed partial class MultiOrderDialogViewModel : DialogViewModel
{
    private readonly AppServices _services;
    /// <summary>
    /// The actions always read ids from this list as received, not from the displayed Orders copy.
    /// </summary>
    private readonly IReadOnlyList<AssignSummary> _orders;

    public MultiOrderDialogViewModel(AppServices services, IReadOnlyList<AssignSummary> orders)
    {
        _services = services;
        _orders = orders;

        Title = "Çoklu sipariş";
        Subtitle = $"{orders.Count} sipariş seçildi";
        PrimaryText = "Kuryeye ata";
        PrimaryCommand = new AsyncRelayCommand(AssignToCourierAsync);

        TertiaryText = "Kurye seçmeden oluştur";
        TertiaryIsDanger = false;
        TertiaryCommand = new AsyncRelayCommand(CreateGroupAsync);

        // The collection spread makes a separate List for the view, so the view binding and the
        // actions do not share one instance.
        Orders = [.. orders];

        // The task is discarded, so the constructor returns before couriers arrive and Couriers
        // stays an empty list until the call completes.
        _ = LoadCouriersAsync();
    }

    public override double DialogWidth => 600;

    public List<AssignSummary> Orders { get; }

    /// <summary>
    /// LoadCouriersAsync replaces the whole list so the generated setter raises a change
    /// notification; editing the list in place would not notify the view.
    /// </summary>
    [ObservableProperty]
    private List<CourierOption> _couriers = [];

    [ObservableProperty]
    private CourierOption? _selectedCourier;

    public string HelpText =>
        "Kurye seçmezseniz siparişler bekleme süresi dolunca tek teklif olarak uygun kuryeye gider.";

    private async Task LoadCouriersAsync()
    {
        var outcome = await _services.Api.ListCouriersAsync();
        // On failure Couriers stays empty, so only the courier-less action can succeed.
        if (!outcome.IsSuccess)
        {
            Error = outcome.Error;
            return;
        }

        // Only active couriers can be chosen. Names are sorted case-insensitively under
        // Turkish rules, so "İ" and "ı" land where Turkish readers expect them.
        Couriers = outcome.Value!
            .Where(x => x.Status == (int)CourierStatus.Active)
            .OrderBy(x => x.FullName, StringComparer.Create(CultureInfo.GetCultureInfo("tr-TR"), true))
            .Select(x => new CourierOption(x.Id, $"{x.FullName} — {Format.Phone(x.Phone)}"))
            .ToList();
    }

    /// <summary>
    /// This shared guard also sets Error, so callers just return when it fails; a count of 0 or 1
    /// fails.
    /// </summary>
    private bool HasEnoughOrders()
    {
        if (_orders.Count >= 2) return true;
        Error = "Çoklu sipariş için en az 2 sipariş seçin.";
        return false;
    }

    private async Task AssignToCourierAsync()
    {
        // Clearing first means a message from an earlier attempt does not survive a new click.
        Error = null;
        if (!HasEnoughOrders()) return;
        if (SelectedCourier is null)
        {
            Error = "Kurye seçin ya da \"Kurye seçmeden oluştur\" düğmesini kullanın.";
            return;
        }

        IsBusy = true;
        try
        {
            // The id is captured before any await, so the API delegate uses the courier chosen at
            // click time even if the selection changes while later dialogs are open.
            var courierId = SelectedCourier.Id;
            var ids = _orders.Select(x => x.OrderId).ToList();
            // The delegate forwards the flags' Force and AllowOverCapacity values to the API, and
            // the three strings are the button labels handed to ConfirmRetry.
            var outcome = await ConfirmRetry.RunFlagsAsync(
                _services.Dialogs,
                flags => _services.Api.CreateMultiOrderAsync(courierId, ids, flags.Force, flags.AllowOverCapacity),
                "Yine de ata", "Yine de oluştur", "Vazgeç");
            await FinishAsync(outcome, "Çoklu sipariş kuryeye atandı.");
        }
        finally { IsBusy = false; }
    }

    private async Task CreateGroupAsync()
    {
        Error = null;
        if (!HasEnoughOrders()) return;

        IsBusy = true;
        try
        {
            var ids = _orders.Select(x => x.OrderId).ToList();
            // Unlike assignment, this call takes no courier and no flags.
            var outcome = await _services.Api.CreateOrderGroupAsync(ids);
            await FinishAsync(outcome, "Çoklu sipariş oluşturuldu.");
        }
        finally { IsBusy = false; }
    }

    private Task FinishAsync(ApiOutcome<bool> result, string fallback)
    {
        // Declined is checked before IsSuccess, so backing out of a confirmation shows no error
        // and leaves the dialog open.
        if (result.Code == ConfirmRetry.Declined)
            return Task.CompletedTask;

        if (!result.IsSuccess)
        {
            Error = result.Error;
            return Task.CompletedTask;
        }

        // The server's message is shown when present, otherwise the caller's fallback text.
        _services.Toasts.Success("Başarılı", result.Message ?? fallback);
        Close(true);
        return Task.CompletedTask;
    }
}
