/*
 * Builds the credit top-up dialog. Package cards are made once from
 * CourierCompanyCreditOptions.AllowedCreditCounts, each with its price text and optional badge,
 * and the first card is preselected. Active bank accounts load in the background from the API, and
 * the first one is selected. ChoosePackage and ChooseCustom switch between package mode and custom
 * amount mode and keep the cards' IsSelected flags in step. The primary command checks the count
 * and the account, creates the top-up request, shows a toast and closes with the new request's id.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.ViewModels.Common;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;
using ObreNia.Shared;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>Paket kartı (rozetli kutu).</summary>
public sealed partial class TopUpPackage : ObservableObject
{
    /// <summary>
    /// Set only by the dialog view model (constructor, ChoosePackage, ChooseCustom), so at most one
    /// card is selected at a time.
    /// </summary>
    [ObservableProperty] private bool _isSelected;

    public TopUpPackage(int count, string label, string priceText, string? badge)
    {
        Count = count;
        Label = label;
        PriceText = priceText;
        Badge = badge;
    }

    public int Count { get; }
    public string Label { get; }
    public string PriceText { get; }
    public string? Badge { get; }
    public bool HasBadge => Badge is not null;

    public override string ToString() => Label;
}

/// <summary>«Kontör Yükle» ekranı (mobil StartTopUpDialog karşılığı): paket veya 1–100.000 arası özel miktar + banka hesabı → kontör yükleme talebi.</summary>
public sealed partial class StartTopUpDialogViewModel : DialogViewModel
{
    private readonly AppServices _services;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NoAccounts))]
    private List<BankAccountDto> _accounts = [];
    [ObservableProperty] private BankAccountDto? _selectedAccount;
    [ObservableProperty] private TopUpPackage? _selectedPackage;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PackageMode))]
    private bool _customMode;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CustomPriceText))]
    private string _customText = "1";

    public StartTopUpDialogViewModel(AppServices services)
    {
        _services = services;
        Title = "Kontör Yükle";
        Subtitle = "Kontör paketini ve ödemeyi yapacağınız bankayı seçin. 10.000 kontör ve üzeri alımlarda kontör 4 ₺, 30.000 ve üzeri alımlarda 3 ₺.";
        PrimaryText = "Devam Et";
        PrimaryCommand = new AsyncRelayCommand(SubmitAsync);

        Packages = CourierCompanyCreditOptions.AllowedCreditCounts.Select(Pack).ToList();
        // The SelectedPackage setter does not touch the card, so the first card's flag is set by
        // hand to match.
        SelectedPackage = Packages[0];
        SelectedPackage.IsSelected = true;

        // Not awaited so the constructor returns at once; the account list, the selection or Error
        // fill in when the call finishes.
        _ = LoadAccountsAsync();
    }

    public override double DialogWidth => 600;

    public List<TopUpPackage> Packages { get; }

    public bool PackageMode => !CustomMode;
    public bool NoAccounts => Accounts.Count == 0;

    /// <summary>Özel miktar seçilince canlı tutar.</summary>
    public string CustomPriceText => int.TryParse(CustomText, out var n) ? PriceText(n) : "—";

    /// <summary>Toplam tutar ve kontör başı fiyat metni; tutar hesaplanamazsa «—».</summary>
    public static string PriceText(int count)
    {
        var total = CourierCompanyCreditOptions.ComputeTotalPrice(count);
        // ComputeTotalPrice returns a nullable decimal; null yields "—" instead of a price.
        if (total is not decimal t) return "—";
        return $"{Format.Number(t)} ₺ · kontör başı {Format.Number(CourierCompanyCreditOptions.UnitPriceFor(count))} ₺";
    }

    private static TopUpPackage Pack(int count)
    {
        var label = Format.Number(count) + " kontör";
        var price = PriceText(count);
        // A badge appears only when the count equals a tier threshold exactly; every other count
        // gets no badge.
        string? badge = count switch
        {
            CourierCompanyCreditOptions.MidTierMinCreditCount => "İndirimli",
            CourierCompanyCreditOptions.TopTierMinCreditCount => "En avantajlı",
            _ => null
        };
        return new TopUpPackage(count, label, price, badge);
    }

    private async Task LoadAccountsAsync()
    {
        var outcome = await _services.Api.GetBankAccountsAsync();
        if (!outcome.IsSuccess)
        {
            Error = outcome.Error;
            return;
        }

        // Inactive accounts are dropped here, so they can never be chosen for a request.
        Accounts = [.. outcome.Value!.Where(x => x.IsActive)];
        // Null when no active account exists, and SubmitAsync then refuses with "Banka hesabı
        // seçin."
        SelectedAccount = Accounts.FirstOrDefault();
    }

    [RelayCommand]
    private void ChoosePackage(TopUpPackage package)
    {
        CustomMode = false;
        SelectedPackage = package;
        // Compares by reference, clearing every other card so that only the chosen one stays
        // highlighted.
        foreach (var p in Packages) p.IsSelected = ReferenceEquals(p, package);
    }

    [RelayCommand]
    private void ChooseCustom()
    {
        // SelectedPackage is left as it was; SubmitAsync reads CustomMode to decide which source
        // to use.
        CustomMode = true;
        foreach (var p in Packages) p.IsSelected = false;
    }

    private async Task SubmitAsync()
    {
        Error = null;

        int count;
        if (CustomMode)
        {
            // Non-numeric text or a value outside Min/MaxCustomCreditCount is rejected, e.g.
            // "100001" fails against the stated 100.000 cap.
            if (!int.TryParse(CustomText, out count) || count < CourierCompanyCreditOptions.MinCustomCreditCount || count > CourierCompanyCreditOptions.MaxCustomCreditCount)
            {
                Error = "Kontör adedi 1 ile 100.000 arasında olmalıdır.";
                return;
            }
        }
        else
        {
            // A missing package becomes 0, which the next check turns into an error.
            count = SelectedPackage?.Count ?? 0;
        }

        if (count == 0)
        {
            Error = "Yüklenecek kontör miktarını seçin veya girin.";
            return;
        }
        if (SelectedAccount is null)
        {
            Error = "Banka hesabı seçin.";
            return;
        }

        // IsBusy is cleared in finally even if the API call throws.
        IsBusy = true;
        try
        {
            var outcome = await _services.Api.CreateTopUpAsync(count, SelectedAccount.Id);
            if (!outcome.IsSuccess)
            {
                Error = outcome.Error ?? "Kontör yükleme talebi oluşturulamadı.";
                return;
            }

            _services.Toasts.Success("Başarılı", outcome.Message ?? "Kontör yükleme talebi oluşturuldu.");
            // The new request's id becomes the dialog result.
            Close(outcome.Value!.Id);
        }
        finally
        {
            IsBusy = false;
        }
    }
}
