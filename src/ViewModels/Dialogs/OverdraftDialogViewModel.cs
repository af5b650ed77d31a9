/*
 * Edits one restaurant's overdraft limit and free-service switch. The constructor formats the
 * wallet balance and debt as read-only money texts and turns the current limit into editable
 * Turkish-formatted text. SaveAsync parses that text with TurkishValidators and accepts 0 through
 * 999,999,999 inclusive. It sends the limit and switch for _restaurantId, then shows a toast and
 * closes on success.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Validation;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>
/// Restoranın veresiye limiti ve ücretsiz hizmet anahtarı.
/// </summary>
public sealed partial class OverdraftDialogViewModel : DialogViewModel
{
    private readonly AppServices _services;
    private readonly Guid _restaurantId;

    public OverdraftDialogViewModel(AppServices services, Guid restaurantId, OverdraftDto overdraft)
    {
        _services = services;
        _restaurantId = restaurantId;

        Title = "Veresiye Ayarları";
        Subtitle = overdraft.BusinessName;
        PrimaryText = "Kaydet";
        PrimaryCommand = new AsyncRelayCommand(SaveAsync);

        BalanceText = Format.Money(overdraft.WalletBalance);
        DebtText = Format.Money(overdraft.OverdraftDebt);
        // The debt flag is set only for a debt above zero.
        HasDebt = overdraft.OverdraftDebt > 0;

        // "0.##" under tr-TR uses a comma decimal, no grouping and at most two decimals with
        // trailing zeros dropped: 1500 gives "1500" and 1500.25 gives "1500,25".
        LimitText = overdraft.OverdraftLimit.ToString("0.##", CultureInfo.GetCultureInfo("tr-TR"));
        FreeService = overdraft.FreeService;
    }

    public string BalanceText { get; }
    public string DebtText { get; }
    public bool HasDebt { get; }

    [ObservableProperty]
    private string _limitText = "";

    [ObservableProperty]
    private bool _freeService;

    private async Task SaveAsync()
    {
        Error = null;

        // Parsing comes first, so the bounds below only ever see a parsed number.
        if (!TurkishValidators.TryParseMoney(LimitText, out var limit))
        {
            Error = "Geçerli bir limit girin.";
            return;
        }

        if (limit < 0)
        {
            Error = "Veresiye limiti negatif olamaz.";
            return;
        }

        // The bound is inclusive, so exactly 999,999,999 is accepted.
        if (limit > 999_999_999)
        {
            Error = "Veresiye limiti en fazla 999.999.999 ₺ olabilir.";
            return;
        }

        IsBusy = true;
        try
        {
            var outcome = await _services.Api.SetOverdraftAsync(_restaurantId, limit, FreeService);
            if (!outcome.IsSuccess)
            {
                Error = outcome.Error;
                return;
            }

            _services.Toasts.Success("Başarılı", outcome.Message ?? "Veresiye ayarları güncellendi.");
            Close(true);
        }
        finally { IsBusy = false; }
    }
}
