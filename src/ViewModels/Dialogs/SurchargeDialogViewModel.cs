/*
 * Sets or updates the bad-weather surcharge for one or more selected districts. The constructor
 * prefills the amount only when every region shares the same positive surcharge, and it sets a
 * hint when the regions differ. Saving parses the text as Turkish money and keeps it within 0 to
 * MaxFee, where 0 removes the surcharge. It then calls SetSurchargeAsync for each region in turn
 * and collects the failures. The dialog closes with true only when every call succeeded; otherwise
 * it stays open with a summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.Validation;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>«Kötü Hava İlave Ücreti» (mobil SurchargeDialog karşılığı): seçili ilçeler için belirlenen/güncellenen
/// ilave ücret.</summary>
public sealed partial class SurchargeDialogViewModel : DialogViewModel
{
    private readonly AppServices _services;
    /// <summary>
    /// Caller-supplied regions; all of them receive the same amount on save.
    /// </summary>
    private readonly IReadOnlyList<RegionPricingDto> _regions;

    [ObservableProperty] private string _amountText = "";

    public SurchargeDialogViewModel(AppServices services, IReadOnlyList<RegionPricingDto> regions)
    {
        _services = services;
        _regions = regions;
        Title = "Kötü Hava İlave Ücreti";
        Subtitle = regions.Count == 1 ? regions[0].Province + " / " + regions[0].District : $"{regions.Count} ilçeye uygulanacak";
        PrimaryText = "İlave Ücreti Kaydet";
        PrimaryCommand = new AsyncRelayCommand(SaveAsync);

        // Seçili ilçelerin ilaveleri aynıysa ön-doldur; farklılarda boş bırak.
        var distinct = regions.Select(x => x.BadWeatherSurcharge).Distinct().ToList();
        if (distinct.Count == 1 && distinct[0] > 0m)
            AmountText = distinct[0].ToString("0.##", System.Globalization.CultureInfo.GetCultureInfo("tr-TR"));
        // Null when all regions agree, including when all are zero, so HasHint is false.
        Hint = distinct.Count > 1 ? "Seçili ilçelerde farklı ilave ücretler var; kaydederseniz hepsi bu tutarla değiştirilir." : null;
    }

    public string? Hint { get; }
    public bool HasHint => Hint is not null;

    private async Task SaveAsync()
    {
        Error = null;
        var text = AmountText.Trim();
        // Empty input is rejected instead of being read as zero, so removal requires an explicit
        // 0.
        if (text.Length == 0)
        {
            Error = "İlave ücret girin. İlaveyi kaldırmak için 0 yazın.";
            return;
        }
        if (!TurkishValidators.TryParseMoney(text, out var amount))
        {
            Error = "Biçimi hatalı ilave ücret. Örnek: 15 veya 15,50";
            return;
        }
        if (amount < 0m)
        {
            Error = "İlave ücret negatif olamaz.";
            return;
        }
        if (amount > TurkishValidators.MaxFee)
        {
            Error = "İlave ücret en fazla 999.999,99 ₺ olabilir.";
            return;
        }

        IsBusy = true;
        try
        {
            var failed = new List<string>();
            // Awaited one at a time; a failing region does not stop the remaining ones.
            foreach (var region in _regions)
            {
                var outcome = await _services.Api.SetSurchargeAsync(region.Id, amount);
                if (!outcome.IsSuccess) failed.Add(region.District + ": " + outcome.Error);
            }

            // Example: with 5 regions and 2 failures the message reads "3 ilçe kaydedildi, 2 ilçe
            // kaydedilemedi", followed by at most 3 failure texts.
            if (failed.Count > 0)
            {
                // Diyalog kapanmaz — kısmen uygulanmalar bir sonraki denemede zararsız tekrarlanır.
                Error = $"{_regions.Count - failed.Count} ilçe kaydedildi, {failed.Count} ilçe kaydedilemedi: " + string.Join(" · ", failed.Take(3));
                return;
            }

            // A zero amount reports removal; a positive amount reports saving.
            _services.Toasts.Success("Başarılı", amount > 0m ? "Kötü hava ilave ücreti kaydedildi." : "Kötü hava ilave ücreti kaldırıldı.");
            Close(true);
        }
        finally
        {
            IsBusy = false;
        }
    }
}
