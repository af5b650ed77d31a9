/*
 * Loads the service districts, the bad-weather state and the courier capacity in parallel on
 * activation, then groups the region records into one row per province and district. Row commands
 * either open a dialog or call the API once per underlying record. On success, or when a loop
 * stops at a failure, the command reloads the whole page through ActivateAsync, so rows are
 * rebuilt rather than patched. Capacity is edited on its own and can be saved only after it loaded
 * successfully. Properties derived from Districts are not notified by the collection and are
 * raised by hand after each load.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.ViewModels.Dialogs;

namespace ObreNia.Desktop.ViewModels.Pages;

/// <summary>
/// Çalışma Planım: firmanın hizmet verdiği ilçeler ve her ilçedeki ücret kuralı, ilçe başına sipariş
/// havuzunu açıp kapatma, hava muhalefeti, şehir bedeli ve kurye kapasitesi.
/// </summary>
public sealed partial class RegionsViewModel : PageViewModel
{
    /// <summary>Geçerli aralık; aralık dışı değer API'ye gönderilmez.</summary>
    public const string CapacityRangeMessage = "Kurye kapasitesi 1 ile 12 arasında olmalıdır.";

    /// <summary>
    /// One row per province and district, each wrapping every region record with that pair; the
    /// collection is cleared and refilled on each successful load.
    /// </summary>
    public ObservableCollection<DistrictRowViewModel> Districts { get; } = [];

    /// <summary>
    /// Shows 3 until a load returns a server value; each change also notifies CapacityInput.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CapacityInput))]
    private int _capacity = 3;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasCapacityError))]
    private string? _capacityError;

    /// <summary>
    /// Save stays disabled until the server returned a capacity, so the default 3 is never posted
    /// over the stored value.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SaveCapacityCommand))]
    private bool _capacityLoaded;

    // Yükleme denenmişse ama kapasite alınamamışsa YÜKLENİYOR yazısı takılı kalmasın diye:
    // UI bu bayrakla "alınamadı" durumuna da girer.
    private bool _capacityAttempted;
    /// <summary>
    /// Before the first load both parts are false, so the UI shows loading; after a failed load
    /// this turns true, and after a successful one it stays false.
    /// </summary>
    public bool CapacityLoadFailed => _capacityAttempted && !CapacityLoaded;

    public string CapacityHint =>
        "Bir kuryenin aynı anda taşıyabileceği en fazla paket sayısını yazın (1–12). Yoğunluğa göre istediğiniz zaman değiştirebilirsiniz. Panelden atamada sınır aşılırsa onay sorulur; 12 paketi aşan atama yapılamaz.";

    public decimal? CapacityInput
    {
        get => Capacity;
        // Null, fractional or out-of-int-range input becomes 0, which the 1–12 check rejects on
        // save: 4.5 gives 0, while 7 gives 7. Setting Capacity also clears CapacityError through
        // OnCapacityChanged.
        set => Capacity = value is not decimal d || d != decimal.Truncate(d) || d < int.MinValue || d > int.MaxValue ? 0 : (int)d;
    }
    public bool HasCapacityError => !string.IsNullOrEmpty(CapacityError);

    [ObservableProperty]
    private bool _badWeatherActive;

    /// <summary>true = "Hizmet Bedelleri" sekmesi.</summary>
    [ObservableProperty]
    private bool _pricesTab;

    public bool RegionsTab => !PricesTab;
    /// <summary>
    /// IsLoading comes from the base class; the constructor re-raises IsEmpty whenever it changes.
    /// </summary>
    public bool IsEmpty => Districts.Count == 0 && !IsLoading;
    public bool HasRows => Districts.Count > 0;

    public string BadWeatherBadge => BadWeatherActive ? "Aktif" : "Kapalı";
    /// <summary>
    /// Counts rows, not records: a district with two records and no rule counts once.
    /// </summary>
    public int MissingRuleCount => Districts.Count(x => x.NoRule);
    public bool HasMissingRules => MissingRuleCount > 0;
    public string MissingRulesText => $"{MissingRuleCount} ilçede kurye ücreti tanımlı değil; Toplu Fiyat Kuralı ile tanımlayın.";

    /// <summary>Firma modeli: ücret türü tüm ilçelerde aynı. İlçe fiyatları düzenlenirken bu tür
    /// kilitlenir (ilçe bazında tür değiştirmek yok).</summary>
    public (int PricingModel, int? KilometerPricing)? FirmRule =>
        Districts.Select(x => x.Region).Where(x => x.HasRule)
            .Select(x => ((int, int?)?)(x.PricingModel!.Value, x.KilometerPricing)).FirstOrDefault();

    /// <summary>İlçe fiyatları tablodan her zaman düzenlenebilir.</summary>
    public bool CanEditDistrictPrices => true;
    /// <summary>
    /// Reads the first record that has a rule, which relies on the rule type being the same across
    /// districts.
    /// </summary>
    public string FirmRuleText => Districts.Select(x => x.Region).FirstOrDefault(x => x.HasRule) is { } firm
        ? $"Firma ücret türünüz: {TurkishLabels.RuleSummary(firm)}. Tür tüm ilçelerde aynıdır; ilçe bazında yalnız tutarları değiştirebilirsiniz. Türü değiştirmek için Toplu Fiyat Kuralı'nı kullanın."
        : "Henüz ücret kuralı yok. Toplu Fiyat Kuralı ile firmanızın ücret türünü seçin; tür tüm ilçelerde aynı olur, tutarları ilçeye göre değiştirebilirsiniz.";

    public override string Title => "Çalışma Planım";
    public override string Description => "Hizmet verdiğiniz ilçeleri ve bu ilçelerdeki ücretleri yönetin";

    public RegionsViewModel(AppServices services) : base(services)
    {
        // IsEmpty also reads IsLoading, which turns false only after a load has returned.
        PropertyChanged += (_, e) => { if (e.PropertyName == nameof(IsLoading)) OnPropertyChanged(nameof(IsEmpty)); };
    }

    [RelayCommand]
    private void ShowRegions() => PricesTab = false;

    [RelayCommand]
    private void ShowPrices() => PricesTab = true;

    /// <summary>
    /// The lambda returns the regions error text, or null on success; capacity and bad-weather
    /// failures do not produce an error.
    /// </summary>
    public override Task ActivateAsync() => LoadAsync(async () =>
    {
        var regions = Services.Api.GetRegionsAsync();
        var state = Services.Api.GetBadWeatherStateAsync();
        var capacity = Services.Api.GetCapacityAsync();

        // Waits for all three requests, so the .Result reads below do not block.
        await Task.WhenAll(regions, state, capacity);

        // Set before the regions check, so the capacity state settles even when regions fail.
        _capacityAttempted = true;
        CapacityLoaded = capacity.Result.IsSuccess;
        // Raised by hand because _capacityAttempted is a plain field, and a false-to-false
        // CapacityLoaded raises no change.
        OnPropertyChanged(nameof(CapacityLoadFailed));
        if (capacity.Result.IsSuccess)
        {
            Capacity = capacity.Result.Value;
        }

        // Returning here skips Districts.Clear, so the rows from the previous load stay on screen.
        if (!regions.Result.IsSuccess)
        {
            return regions.Result.Error;
        }

        Districts.Clear();
        // Records sharing a province and district collapse into one row, ordered by province and
        // then district.
        foreach (var group in regions.Result.Value
            .GroupBy(x => (x.Province, x.District))
            .OrderBy(g => g.Key.Province)
            .ThenBy(g => g.Key.District))
        {
            Districts.Add(new DistrictRowViewModel(group.ToList()));
        }

        // On failure the previous bad-weather flag is kept.
        if (state.Result.IsSuccess)
        {
            BadWeatherActive = state.Result.Value.IsActive;
        }

        // These read Districts or depend on it, so they must be raised after the rows are rebuilt.
        foreach (var name in new[] { nameof(IsEmpty), nameof(HasRows), nameof(MissingRuleCount), nameof(HasMissingRules), nameof(MissingRulesText), nameof(CanEditDistrictPrices), nameof(FirmRuleText) })
        {
            OnPropertyChanged(name);
        }

        return null;
    });

    /// <summary>
    /// Any change to the value hides the last range error.
    /// </summary>
    partial void OnCapacityChanged(int value) => CapacityError = null;

    partial void OnCapacityLoadedChanged(bool value) => OnPropertyChanged(nameof(CapacityLoadFailed));

    partial void OnBadWeatherActiveChanged(bool value) => OnPropertyChanged(nameof(BadWeatherBadge));

    partial void OnPricesTabChanged(bool value) => OnPropertyChanged(nameof(RegionsTab));

    [RelayCommand(CanExecute = nameof(CapacityLoaded))]
    private async Task SaveCapacityAsync()
    {
        // Repeats the CanExecute condition, so the method does nothing when capacity never loaded.
        if (!CapacityLoaded)
        {
            return;
        }

        // Matches CapacityRangeMessage; the 0 produced by invalid CapacityInput is rejected here.
        if (Capacity is < 1 or > 12)
        {
            CapacityError = CapacityRangeMessage;
            return;
        }

        var outcome = await Services.Api.SetCapacityAsync(Capacity);
        if (!outcome.IsSuccess)
        {
            Services.Toasts.Error("Hata", outcome.Error ?? "Kapasite kaydedilemedi.");
            return;
        }

        // Adopts the value the server returned instead of keeping the one that was sent.
        Capacity = outcome.Value;
        Services.Toasts.Success("Başarılı", outcome.Message ?? "Kurye kapasitesi güncellendi.");
    }

    [RelayCommand]
    private async Task AddRegionAsync()
    {
        // Passes the current province and district pairs to the dialog.
        var active = Districts.Select(x => (x.Province, x.District)).ToList();
        var vm = new AddRegionDialogViewModel(Services, active);
        if (await Services.Dialogs.ShowAsync<bool?>(vm) == true)
        {
            await ActivateAsync();
        }
    }

    /// <summary>Mahalle seçimi.</summary>
    [RelayCommand]
    private async Task SelectNeighborhoodsAsync(DistrictRowViewModel? row)
    {
        if (row is null) return;
        // Passes null for the active pairs and supplies the existing district with its
        // neighborhoods.
        var vm = new AddRegionDialogViewModel(Services, null, row.Province, row.District, row.Neighborhoods);
        if (await Services.Dialogs.ShowAsync<bool?>(vm) == true)
        {
            await ActivateAsync();
        }
    }

    [RelayCommand]
    private async Task RemoveAsync(DistrictRowViewModel? row)
    {
        if (row is null)
        {
            return;
        }

        if (!await Services.Dialogs.ConfirmAsync(
            "İlçe çalışma planından çıkarılsın mı?",
            $"{row.District} çalışma planınızdan çıkarılır; buradaki yeni siparişler kuryelerinize gitmez ve ilçenin ücretleri silinir. Açık atamalar etkilenmez.",
            "Evet, çıkar", destructive: true))
        {
            return;
        }

        // Removes the row's records one by one. At the first failure the loop stops and reloads,
        // so records removed before it stay removed.
        foreach (var region in row.Rows)
        {
            var outcome = await Services.Api.RemoveRegionAsync(region.Id);
            if (!outcome.IsSuccess)
            {
                Services.Toasts.Error("Hata", outcome.Error ?? "İlçe çıkarılamadı.");
                await ActivateAsync();
                return;
            }
        }

        Services.Toasts.Success("Başarılı", $"{row.District} çalışma planından çıkarıldı.");
        await ActivateAsync();
    }

    /// <summary>Sipariş havuzu düğmesi: kapatılırsa o ilçedeki siparişler kurye uygulamasına düşmez;
    /// açılırsa sipariş hazırlandıktan 3 dakika sonra yeniden kurye uygulamasına düşer.</summary>
    [RelayCommand]
    private async Task ToggleIntakeAsync(DistrictRowViewModel? row)
    {
        if (row is null)
        {
            return;
        }

        // The direction follows the current row state: an open row means closing is true, and that
        // value is passed to SetOrderIntakeAsync.
        var closing = row.IsOpen;
        if (!await Services.Dialogs.ConfirmAsync(
            closing ? "Sipariş havuzu kapatılsın mı?" : "Sipariş havuzu açılsın mı?",
            closing
                ? $"{row.District} ilçesindeki tüm mağazaların siparişleri kurye mobil uygulamasına hiç düşmez; bu siparişleri yalnız bu ekrandan kurye atayarak yönetirsiniz. Açık atamalar etkilenmez."
                : $"{row.District} ilçesindeki siparişler, hazırlandıktan 3 dakika sonra yeniden kurye uygulamasına düşer.",
            closing ? "Evet, kapat" : "Evet, aç", destructive: closing))
        {
            return;
        }

        foreach (var region in row.Rows)
        {
            // Same per-record loop as removal: a failure reloads and leaves earlier records
            // already switched.
            var outcome = await Services.Api.SetOrderIntakeAsync(region.Id, closing);
            if (!outcome.IsSuccess)
            {
                Services.Toasts.Error("Hata", outcome.Error ?? "İşlem yapılamadı.");
                await ActivateAsync();
                return;
            }
        }

        Services.Toasts.Success("Başarılı", closing ? "Sipariş havuzu kapatıldı." : "Sipariş havuzu açıldı.");
        await ActivateAsync();
    }

    /// <summary>İlçe fiyatları diyaloğu: ücret türü firma genelinde sabit olduğu için ilçede
    /// yalnız değer alanları açılır.</summary>
    [RelayCommand]
    private async Task EditPricesAsync(DistrictRowViewModel? row)
    {
        if (row is null)
        {
            return;
        }

        // Passes FirmRule so the dialog keeps the firm-wide rule type; it is null when no record
        // has a rule yet.
        var vm = new PricingRuleDialogViewModel(Services, row.Rows, general: false, firmRule: FirmRule);
        if (await Services.Dialogs.ShowAsync<bool?>(vm) == true)
        {
            await ActivateAsync();
        }
    }

    /// <summary>Toplu Fiyat Kuralı: tüm ilçelerin kayıtları için tek kural.</summary>
    [RelayCommand]
    private async Task GeneralRuleAsync()
    {
        // With no rows there are no records to apply a rule to.
        if (Districts.Count == 0)
        {
            return;
        }

        // Every record of every district goes in one flattened list; firmRule is null, so the rule
        // type can be chosen.
        var vm = new PricingRuleDialogViewModel(
            Services,
            Districts.SelectMany(x => x.Rows).ToList(),
            general: true,
            firmRule: null);

        if (await Services.Dialogs.ShowAsync<bool?>(vm) == true)
        {
            await ActivateAsync();
        }
    }

    [RelayCommand]
    private async Task EditSurchargeAsync(DistrictRowViewModel? row)
    {
        if (row is null)
        {
            return;
        }

        // Receives every record of the row, so the surcharge covers the whole district.
        var vm = new SurchargeDialogViewModel(Services, row.Rows);
        if (await Services.Dialogs.ShowAsync<bool?>(vm) == true)
        {
            await ActivateAsync();
        }
    }

    [RelayCommand]
    private async Task OpenBadWeatherAsync()
    {
        var vm = new BadWeatherDialogViewModel(Services);
        // Diyalog kapatılınca sekmedeki Aktif/Kapalı rozeti sunucu durumuyla uyumlanır.
        await Services.Dialogs.ShowAsync(vm);
        // Raised and followed by a reload whatever the dialog returned, since its result is
        // ignored.
        Services.Events.RaiseBadWeatherChanged();
        await ActivateAsync();
    }

}
