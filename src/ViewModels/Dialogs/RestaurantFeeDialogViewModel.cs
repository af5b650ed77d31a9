/*
 * Edits the fee charged to a single restaurant. The constructor pre-fills the amount box from the
 * current fee. The primary command validates the text, sends the fee to the API, shows a success
 * toast and closes the dialog with true. Any validation or API error is shown in Error and leaves
 * the dialog open.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.Validation;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>Restorandan Alınacak Ücret diyaloğu: tutar (boşsa kaldır).</summary>
public sealed partial class RestaurantFeeDialogViewModel : DialogViewModel
{
    private readonly AppServices _services;
    private readonly Guid _restaurantId;

    [ObservableProperty] private string _amountText = "";

    public RestaurantFeeDialogViewModel(AppServices services, Guid restaurantId, string businessName, decimal? current)
    {
        _services = services;
        _restaurantId = restaurantId;

        Title = "Restorandan Alınacak Ücret";
        Subtitle = businessName;
        PrimaryText = "Kaydet";
        PrimaryCommand = new AsyncRelayCommand(SaveAsync);

        // A null fee shows an empty box. Otherwise "0.##" with tr-TR prints up to two decimals
        // with a comma and no grouping, so 1234.5 becomes "1234,5".
        AmountText = current is null ? "" : current.Value.ToString("0.##", CultureInfo.GetCultureInfo("tr-TR"));
    }

    private async Task SaveAsync()
    {
        Error = null;

        decimal? fee = null;
        // Blank or whitespace text leaves fee null, which is sent as-is to clear the fee.
        if (!string.IsNullOrWhiteSpace(AmountText))
        {
            if (!TurkishValidators.TryParseMoney(AmountText, out var parsed) || parsed < 0)
            {
                Error = "Geçerli bir ücret tutarı girin.";
                return;
            }
            if (parsed > TurkishValidators.MaxFee)
            {
                Error = "Ücret en fazla 999.999,99 ₺ olabilir.";
                return;
            }
            fee = parsed;
        }

        // The finally block resets IsBusy on success, on API failure and if the call throws.
        IsBusy = true;
        try
        {
            var result = await _services.Api.SetRestaurantFeeAsync(_restaurantId, fee);
            if (!result.IsSuccess)
            {
                Error = result.Error;
                return;
            }
            _services.Toasts.Success("Başarılı", result.Message ?? "Restorandan alınacak ücret kaydedildi.");
            Close(true);
        }
        finally
        {
            IsBusy = false;
        }
    }
}
