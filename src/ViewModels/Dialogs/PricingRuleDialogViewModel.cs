/*
 * Edits the pricing rule of one or more regions (districts or neighbourhoods) in a dialog, either
 * as a single general form applied to every given region or as a per-row price table. The
 * constructor picks the fee model from the existing rule or a fixed firm rule. It then fills the
 * table from the given neighbourhoods, or loads the district's neighbourhood catalogue in the
 * background. The flags IsPerKm, IsDynamic and IsSalary drive many derived visibility properties,
 * which RaiseMode refreshes together. Bulk actions only rewrite row texts; every API write happens
 * in SaveAsync or ClearAsync, after all input has been validated.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>
/// İlçe/mahalle fiyatlandırma kuralı. İlçe kartından seçilen ilçe veya genel <see cref="IsGeneral"/>
/// moduyla tüm ilçelere uygulanır. Ücret modeli (paket / 1 km başı / dinamik) üstte seçilir; tablo
/// ve toplu ücret bu modele göre şekillenir.
/// </summary>
public sealed partial class PricingRuleDialogViewModel : DialogViewModel
{
    /// <summary>En fazla 20 kademe.</summary>
    private const int MaxTiers = 20;

    /// <summary>
    /// Accepts digits with an optional '.' or ',' followed by one or two decimals, so "12", "12,5"
    /// and "12.50" pass while "12,505", "1.000,00" and "-3" are rejected before money parsing.
    /// </summary>
    private static readonly Regex DecimalPattern = new(@"^\d+([.,]\d{1,2})?$");
    /// <summary>
    /// Used for "0.##" formatting, which gives comma decimals such as "12,5", and for
    /// culture-aware, case-insensitive sorting of neighbourhood names.
    /// </summary>
    private static readonly CultureInfo Turkish = CultureInfo.GetCultureInfo("tr-TR");

    /// <summary>
    /// Supplies the API, toast and confirmation-dialog services that every save and clear path
    /// uses.
    /// </summary>
    private readonly AppServices _services;
    /// <summary>
    /// The regions this dialog was opened for; entry 0 supplies province and district for the
    /// subtitle and the catalogue lookup, so the list must not be empty.
    /// </summary>
    private readonly IReadOnlyList<RegionPricingDto> _regions;
    /// <summary>Mahalle seçilmeden açıldığında satırlar ilçenin mahalle kataloğundan gelir.</summary>
    private bool _catalogMode;

    /// <summary>
    /// The default of true makes per-kilometre pricing the model when no rule exists; the
    /// constructor writes the backing fields directly, so the change hooks do not run during
    /// construction.
    /// </summary>
    [ObservableProperty]
    private bool _isPerKm = true;

    [ObservableProperty]
    private bool _isDynamic;

    /// <summary>
    /// Stays true while the catalogue rows load; SaveAsync refuses to run until it is cleared.
    /// </summary>
    [ObservableProperty]
    private bool _isLoadingRows;

    /// <summary>
    /// In general mode these three texts are the form itself; in table mode they are the bulk
    /// values that ApplyBulk writes into the selected rows.
    /// </summary>
    [ObservableProperty]
    private string _bulkPackageText = "";

    [ObservableProperty]
    private string _bulkKmText = "";

    [ObservableProperty]
    private string _bulkRestaurantText = "";

    /// <summary>
    /// Salary mode; it is only set through ModelSalary and hides every fee table and km choice.
    /// </summary>
    [ObservableProperty]
    private bool _isSalary;

    /// <summary>
    /// Null until a period is chosen or prefilled; SaveSalaryAsync rejects null.
    /// </summary>
    [ObservableProperty]
    private int? _salaryPeriod;

    /// <summary>
    /// Raw amount text, parsed only when the salary plan is saved.
    /// </summary>
    [ObservableProperty]
    private string _salaryAmountText = "";

    /// <summary>
    /// Summary of courier salary plans; an empty value hides the info panel through HasSalaryInfo.
    /// </summary>
    [ObservableProperty]
    private string _salaryInfo = "";

    /// <summary>
    /// Filled by LoadSalaryInfoAsync and used only to count couriers and to filter the salary plans
    /// that belong to them.
    /// </summary>
    private List<Guid> _courierIds = [];

    /// <summary>
    /// Convenience overload for a single region, which always uses table mode without a firm rule.
    /// </summary>
    public PricingRuleDialogViewModel(AppServices services, RegionPricingDto region)
        : this(services, new[] { region })
    {
    }

    /// <summary>
    /// When firmRule is given outside general mode, the fee model is locked to it and the model
    /// selector is hidden.
    /// </summary>
    public PricingRuleDialogViewModel(AppServices services, IReadOnlyList<RegionPricingDto> regions, bool general = false, (int Model, int? KmPricing)? firmRule = null)
    {
        _services = services;
        _regions = regions;
        IsGeneral = general;

        var first = regions[0];
        // Three neighbourhoods of one district count as 1, which gives the subtitle "Province /
        // District"; regions in two districts give "2 ilçe".
        var districtCount = regions.Select(x => x.District).Distinct().Count();

        Title = general ? "Toplu Fiyat Kuralı" : "İlçe Ücretleri";
        Subtitle = general
            ? "Girdiğiniz kural çalışma planınızdaki tüm ilçelere, Sabit Ücret ise tüm kuryelerinize uygulanır."
            : districtCount == 1 ? $"{first.Province} / {first.District}" : $"{districtCount} ilçe";
        PrimaryText = "Ücretleri Kaydet";
        PrimaryCommand = new AsyncRelayCommand(SaveAsync);
        // The clear button is offered only when some region is a district-level record (empty
        // neighbourhood); general mode adds it unconditionally further down.
        if (regions.Any(r => r.Neighborhood.Length == 0))
        {
            TertiaryText = "Kuralı Temizle";
            TertiaryCommand = new AsyncRelayCommand(ClearAsync);
        }

        // Mevcut kuralın modeli ön seçili gelir; kural yoksa varsayılan kilometre başı ücrettir.
        var existing = regions.FirstOrDefault(r => r.PricingModel is 1 or 2);
        // Example: an existing rule with model 2 and km pricing 2 starts dynamic, model 2 with any
        // other km pricing starts fixed per-km, and model 1 starts as package.
        _isDynamic = existing?.PricingModel == 2 && existing.KilometerPricing == 2;
        // With no existing rule, null != 1 is true, so the dialog starts in fixed per-kilometre
        // mode.
        _isPerKm = existing?.PricingModel != 1;

        // Firma kuralı verildiyse ücret modeli ona sabitlenir.
        IsTypeLocked = !general && firmRule.HasValue;
        if (IsTypeLocked)
        {
            var rule = firmRule!.Value;
            // Any firm model other than 1 counts as per-kilometre, and dynamic is chosen only for
            // model 2 with km pricing 2.
            _isPerKm = rule.Model != 1;
            _isDynamic = rule.Model == 2 && rule.KmPricing == 2;
            // Appends the locked model's label, because the model selector is hidden in this
            // state.
            Subtitle += " · " + (_isDynamic ? "Dinamik fiyatlandırma" : _isPerKm ? "Kilometre başı ücret" : "Paket başı ücret");
        }

        if (general)
        {
            PrefillGeneralForm(existing);
            TertiaryText = "Kuralı Temizle";
            TertiaryCommand = new AsyncRelayCommand(ClearAsync);
            // Started without awaiting so the dialog opens at once; the summary and any prefill
            // arrive later through property change notifications.
            _ = LoadSalaryInfoAsync();
        }
        else if (regions.Any(r => r.Neighborhood.Length > 0))
        {
            // Each neighbourhood region becomes its own row that targets only itself, ordered by
            // Turkish culture rules with case ignored.
            foreach (var n in regions.Where(r => r.Neighborhood.Length > 0)
                         .OrderBy(x => x.Neighborhood, StringComparer.Create(Turkish, true)))
                AddRow(n.Neighborhood, new[] { n }, n);
        }
        else
        {
            // Mahalle seçilmemiş: ilçenin katalogdaki tüm mahalleleri satır olur.
            _catalogMode = true;
            // Set before the load starts so that a save attempted during the fetch is rejected.
            IsLoadingRows = true;
            _ = LoadCatalogRowsAsync(first);
        }

        // Needed because the backing field was set directly and OnIsDynamicChanged did not run;
        // this adds two empty tiers only if PrefillGeneralForm added none.
        if (_isDynamic)
            EnsureEditorTiers();
    }

    public bool IsGeneral { get; }

    public bool IsTypeLocked { get; }

    /// <summary>
    /// The model selector appears in general mode, or in table mode when no firm rule locks the
    /// model.
    /// </summary>
    public bool ShowRuleType => IsGeneral || !IsTypeLocked;

    public override double DialogWidth => 860;

    public override double BodyMaxHeight => 600;

    public string NameHeader => IsGeneral ? "İLÇE" : "MAHALLE";

    public ObservableCollection<PriceRowViewModel> Rows { get; } = [];

    public ObservableCollection<TierRowViewModel> Tiers { get; } = [];

    public bool CanAddTier => Tiers.Count < MaxTiers;

    /// <summary>
    /// Outside salary mode exactly one of these three is true; in salary mode all three are false.
    /// </summary>
    public bool IsPackageMode => !IsPerKm && !IsSalary;

    public bool IsKmFixedMode => IsPerKm && !IsDynamic && !IsSalary;

    public bool IsKmDynamicMode => IsPerKm && IsDynamic && !IsSalary;

    public bool ShowKmChoice => ShowRuleType && IsPerKm && !IsSalary;

    /// <summary>
    /// Heights for the table area: 104 for dynamic, 190 for fixed per-km, and 236 otherwise.
    /// </summary>
    public double TableHeight => IsKmDynamicMode ? 104 : IsKmFixedMode ? 190 : 236;

    public bool ShowGeneralCards => IsGeneral;

    public bool ShowDistrictCards => !IsGeneral && !IsTypeLocked;

    /// <summary>
    /// The Table* flags choose the per-row table layout and the Form* flags choose the general form
    /// layout for the same mode.
    /// </summary>
    public bool TablePackage => !IsGeneral && IsPackageMode;

    public bool TableKmFixed => !IsGeneral && IsKmFixedMode;

    public bool TableKmDynamic => !IsGeneral && IsKmDynamicMode;

    public bool FormPackage => IsGeneral && IsPackageMode;

    public bool FormKmFixed => IsGeneral && IsKmFixedMode;

    public bool FormKmDynamic => IsGeneral && IsKmDynamicMode;

    public bool FormSalary => IsGeneral && IsSalary;

    /// <summary>Ücret modeli seçimi: paket, kilometre başı veya maaş.</summary>
    public bool ModelPackage
    {
        // Package is the state in which neither per-km nor salary is set, so choosing package or
        // per-km must clear IsSalary first.
        get => !IsPerKm && !IsSalary;
        set
        {
            if (value)
            {
                IsSalary = false;
                IsPerKm = false;
            }
        }
    }

    public bool ModelPerKm
    {
        get => IsPerKm && !IsSalary;
        set
        {
            if (value)
            {
                IsSalary = false;
                IsPerKm = true;
            }
        }
    }

    public bool ModelSalary
    {
        get => IsSalary;
        // Choosing salary leaves IsPerKm as it was, so returning to the km options restores the
        // previous per-km choice.
        set { if (value) { IsSalary = true; } }
    }

    /// <summary>
    /// Radio pair for fixed or dynamic per-km pricing; setting dynamic also forces per-km through
    /// OnIsDynamicChanged.
    /// </summary>
    public bool KmFixed { get => !IsDynamic; set { if (value) { IsDynamic = false; } } }

    public bool KmDynamicChoice { get => IsDynamic; set { if (value) { IsDynamic = true; } } }

    /// <summary>Maaş dönemi: Günlük=1, Haftalık=2, Aylık=3.</summary>
    public bool SalaryDaily { get => SalaryPeriod == 1; set { if (value) { SalaryPeriod = 1; } } }

    public bool SalaryWeekly { get => SalaryPeriod == 2; set { if (value) { SalaryPeriod = 2; } } }

    public bool SalaryMonthly { get => SalaryPeriod == 3; set { if (value) { SalaryPeriod = 3; } } }

    public bool HasSalaryInfo => SalaryInfo.Length > 0;

    /// <summary>
    /// These generated change hooks keep the many derived mode properties in sync with the three
    /// flags.
    /// </summary>
    partial void OnIsPerKmChanged(bool value) => RaiseMode();

    partial void OnIsDynamicChanged(bool value)
    {
        // Dynamic pricing is only a per-km variant, so enabling it also switches the model to
        // per-km, and the first entry seeds two empty tiers.
        if (value && !IsPerKm)
            IsPerKm = true;
        if (value)
            EnsureEditorTiers();
        RaiseMode();
    }

    partial void OnIsSalaryChanged(bool value) => RaiseMode();

    partial void OnSalaryPeriodChanged(int? value)
    {
        // Raises all three period radios, because a change of SalaryPeriod flips two of them at
        // once.
        foreach (var p in new[] { nameof(SalaryDaily), nameof(SalaryWeekly), nameof(SalaryMonthly) })
            OnPropertyChanged(p);
    }

    partial void OnSalaryInfoChanged(string value) => OnPropertyChanged(nameof(HasSalaryInfo));

    /// <summary>Firma kapsamındaki kuryelerin maaş planı özetini gösterir; tüm kuryeler aynı planı paylaşıyorsa formu ön doldurur.</summary>
    private async Task LoadSalaryInfoAsync()
    {
        // Any failed request returns early and leaves SalaryInfo empty, which keeps the info panel
        // hidden.
        var couriers = await _services.Api.ListCouriersAsync();
        if (!couriers.IsSuccess) return;
        _courierIds = couriers.Value!.Select(x => x.Id).ToList();

        var plans = await _services.Api.ListSalaryPlansAsync();
        if (!plans.IsSuccess) return;
        // Only plans of couriers returned by the courier list are counted.
        var mine = plans.Value!.Where(p => _courierIds.Contains(p.CourierId)).ToList();

        SalaryInfo = _courierIds.Count == 0
            ? "Firmanıza bağlı kurye bulunamadı."
            : mine.Count == 0
                ? $"{_courierIds.Count} kuryenin hiçbirinde maaş planı yok; sipariş başı kazanç bölge kuralına göre hesaplanır."
                : $"{mine.Count} / {_courierIds.Count} kuryede maaş planı tanımlı.";

        // Prefill happens only when every courier has a plan and all plans share one period and
        // amount; for example, 5 couriers with 5 plans of (3, 20000) give period 3 and amount
        // "20000". With zero couriers, combos is empty and nothing is prefilled.
        var combos = mine.Select(p => (p.Period, p.Amount)).Distinct().ToList();
        if (mine.Count == _courierIds.Count && combos.Count == 1)
        {
            SalaryPeriod = combos[0].Period;
            SalaryAmountText = combos[0].Amount.ToString("0.##", Turkish);
        }
    }

    /// <summary>
    /// Genel modda mevcut kuralın ücretlerini forma (toplu metinler / dinamik editör) ön doldurur.
    /// </summary>
    private void PrefillGeneralForm(RegionPricingDto? region)
    {
        // Without an existing rule the form stays blank.
        if (region is null) return;
        // Num shows zero fees as empty text, so a zero restaurant fee appears as an unfilled
        // field.
        BulkRestaurantText = Num(region.RestaurantFeeAmount);
        if (region.PricingModel == 1)
        {
            BulkPackageText = Num(region.FeeAmount ?? 0m);
        }
        else if (region.PricingModel == 2 && region.KilometerPricing == 2)
        {
            // A rule with null tiers adds none here, and the constructor then seeds the editor
            // with two empty tiers.
            foreach (var tier in region.Tiers ?? [])
            {
                Tiers.Add(new TierRowViewModel(RemoveEditorTier)
                {
                    UpToText = tier.UpToKilometers?.ToString("0.##", Turkish) ?? "",
                    FeeText = tier.FeeAmount.ToString("0.##", Turkish)
                });
            }

            // Marks the final row, whose upper limit ParseTiers ignores.
            RefreshEditorLast();
        }
        else if (region.PricingModel == 2)
        {
            // For fixed per-km rules, BaseFeeAmount holds the package part and FeeAmount holds the
            // per-kilometre fee, which is the same split SaveGeneralAsync writes back.
            BulkPackageText = Num(region.BaseFeeAmount);
            BulkKmText = Num(region.FeeAmount ?? 0m);
        }
    }

    private void RaiseMode()
    {
        // Lists every property derived from IsPerKm, IsDynamic or IsSalary, so any newly added
        // derived property must be included here or the view will not refresh it.
        foreach (var p in new[]
        {
            nameof(IsPackageMode), nameof(IsKmFixedMode), nameof(IsKmDynamicMode), nameof(ShowKmChoice),
            nameof(TablePackage), nameof(TableKmFixed), nameof(TableKmDynamic),
            nameof(FormPackage), nameof(FormKmFixed), nameof(FormKmDynamic), nameof(FormSalary),
            nameof(ModelPackage), nameof(ModelPerKm), nameof(ModelSalary), nameof(KmFixed), nameof(KmDynamicChoice), nameof(TableHeight),
        })
        {
            OnPropertyChanged(p);
        }
    }

    public bool HasRows => Rows.Count > 0;

    /// <summary>
    /// Recounts on every read; AddRow's handler raises it whenever a row's IsSelected changes.
    /// </summary>
    public int SelectedCount => Rows.Count(x => x.IsSelected);

    public bool HasSelection => SelectedCount > 0;

    public string SelectionText => SelectedCount > 0 ? $"{SelectedCount} satır seçili" : "Toplu işlem için satırları seçin";

    public bool AllSelected
    {
        get => Rows.Count > 0 && Rows.All(x => x.IsSelected);
        // Sets each row, and each row's IsSelected change in turn raises the selection counters
        // through the handler added in AddRow.
        set
        {
            foreach (var row in Rows)
                row.IsSelected = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// A completely blank editor means bulk apply in dynamic mode leaves the tiers of the target
    /// rows untouched instead of failing validation.
    /// </summary>
    private bool EditorHasContent() =>
        Tiers.Any(t => t.UpToText.Trim().Length > 0 || t.FeeText.Trim().Length > 0);

    /// <summary>Dinamik moda ilk girişte boş iki kademe hazır gelir.</summary>
    private void EnsureEditorTiers()
    {
        // Two rows form the smallest useful tiered rule: one bounded tier followed by the
        // open-ended last tier.
        if (Tiers.Count == 0)
        {
            AddTier();
            AddTier();
        }
    }

    [RelayCommand]
    private void AddTier()
    {
        // Holds the 20-tier cap; CanAddTier lets the view disable the button, and this check
        // covers any other caller.
        if (Tiers.Count >= MaxTiers)
        {
            Error = "En fazla 20 kademe tanımlanabilir.";
            return;
        }

        Tiers.Add(new TierRowViewModel(RemoveEditorTier));
        RefreshEditorLast();
    }

    private void RemoveEditorTier(TierRowViewModel row)
    {
        // Removal is refused while two or fewer rows remain, so the editor never drops below two
        // tiers.
        if (Tiers.Count <= 2)
            return;
        Tiers.Remove(row);
        RefreshEditorLast();
    }

    /// <summary>Son kademeyi işaretler (üst sınırı yoktur) ve kademe ekleme durumunu yeniler.</summary>
    private void RefreshEditorLast()
    {
        // Only the final row is flagged, because the last tier has no upper limit; this must be
        // rerun after every add or remove.
        for (var i = 0; i < Tiers.Count; i++)
            Tiers[i].IsLast = i == Tiers.Count - 1;
        OnPropertyChanged(nameof(CanAddTier));
    }

    private PriceRowViewModel AddRow(string name, IReadOnlyList<RegionPricingDto> targets, RegionPricingDto? source)
    {
        // Each row receives ApplyTiersToSelected as its callback for copying its tiers onto the
        // other selected rows.
        var row = new PriceRowViewModel(name, targets, ApplyTiersToSelected);
        if (source is not null)
            Prefill(row, source);
        // Forwards IsSelected changes of the row to the dialog's selection properties; other row
        // property changes are ignored.
        row.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(PriceRowViewModel.IsSelected))
                return;
            OnPropertyChanged(nameof(SelectedCount));
            OnPropertyChanged(nameof(HasSelection));
            OnPropertyChanged(nameof(SelectionText));
            OnPropertyChanged(nameof(AllSelected));
        };
        Rows.Add(row);
        // HasRows depends on the collection count, so it is raised after each added row.
        OnPropertyChanged(nameof(HasRows));
        return row;
    }

    /// <summary>
    /// Zero and negative values render as empty text; for example, 12.5m gives "12,5" and 0m gives
    /// "".
    /// </summary>
    private static string Num(decimal value) =>
        value > 0 ? value.ToString("0.##", Turkish) : "";

    /// <summary>
    /// Maps an existing rule into row texts using the same model split as PrefillGeneralForm: model
    /// 1 fills the package fee, model 2 with km pricing 2 fills tiers, and other model 2 rules fill
    /// base and km fees.
    /// </summary>
    private static void Prefill(PriceRowViewModel row, RegionPricingDto region)
    {
        row.RestaurantFeeText = Num(region.RestaurantFeeAmount);
        if (region.PricingModel == 1)
        {
            row.PackageFeeText = Num(region.FeeAmount ?? 0);
        }
        else if (region.PricingModel == 2 && region.KilometerPricing == 2)
        {
            row.SetTiers((region.Tiers ?? []).Select(t =>
                (t.UpToKilometers?.ToString("0.##", Turkish) ?? "",
                 t.FeeAmount.ToString("0.##", Turkish))));
        }
        else if (region.PricingModel == 2)
        {
            row.PackageFeeText = Num(region.BaseFeeAmount);
            row.KmFeeText = Num(region.FeeAmount ?? 0);
        }
    }

    /// <summary>İlçenin katalogdaki mahalleleri satır olur.</summary>
    private async Task LoadCatalogRowsAsync(RegionPricingDto region)
    {
        // The finally block clears the loading flag even when a lookup throws.
        try
        {
            var names = new List<string>();
            var provinces = await _services.Api.GetProvincesAsync();
            // Province and district names are matched through FoldKey on both sides, so the
            // comparison goes by the folded form and not by the raw spelling.
            var province = provinces.Value?.FirstOrDefault(x =>
                ObreNia.Desktop.Validation.TurkishValidators.FoldKey(x.Name) ==
                ObreNia.Desktop.Validation.TurkishValidators.FoldKey(region.Province));
            if (province is not null)
            {
                var districts = await _services.Api.GetDistrictsAsync(province.Id);
                var district = districts.Value?.FirstOrDefault(x =>
                    ObreNia.Desktop.Validation.TurkishValidators.FoldKey(x.Name) ==
                    ObreNia.Desktop.Validation.TurkishValidators.FoldKey(region.District));
                if (district is not null)
                {
                    var localities = await _services.Api.GetLocalitiesAsync(district.Id);
                    // Catalogue names are de-duplicated and sorted, so each neighbourhood gives
                    // exactly one row; every row targets the same district region.
                    if (localities.IsSuccess)
                        names = localities.Value!.Select(x => x.Name).Distinct()
                            .OrderBy(x => x, StringComparer.Create(Turkish, true)).ToList();
                }
            }

            // An unresolved province or district or a failed locality request all end here with an
            // empty list.
            if (names.Count == 0)
            {
                // Mahalle kataloğu alınamadı: ilçe satırına düşülür, ücretler fiilen ilçe geneline uygulanır.
                _catalogMode = false;
                // Leaving catalog mode makes SaveAsync use SaveRowsAsync, so this single row saves
                // directly to the district record.
                AddRow("Tüm ilçe", new[] { region }, region);
            }
            else
            {
                foreach (var name in names)
                    AddRow(name, new[] { region }, region);
            }
        }
        finally
        {
            IsLoadingRows = false;
            // AllSelected depends on the rows that now exist, so it is raised after loading
            // completes.
            OnPropertyChanged(nameof(AllSelected));
        }
    }

    /// <summary>
    /// Tabloda işaretli satırlara toplu ücret yazar (hangi model açıksa o ücret). Gerçek kaydetme
    /// yine "Ücretleri Kaydet" ile yapılır.
    /// </summary>
    [RelayCommand]
    private void ApplyBulk()
    {
        Error = null;
        var targets = Rows.Where(x => x.IsSelected).ToList();
        if (targets.Count == 0)
        {
            Error = "Önce ücret uygulanacak satırları seçin.";
            return;
        }

        // A blank bulk field yields null without an error, so that value is left unchanged on the
        // target rows.
        var restaurant = ParseBulk(BulkRestaurantText, "restorandan alınan ücret", out var restaurantError);
        if (restaurantError is not null)
        {
            Error = restaurantError;
            return;
        }

        if (IsKmDynamicMode)
        {
            List<PricingTierDto>? editorTiers = null;
            // Tiers are validated only when the editor has some text, which allows a bulk update
            // of the restaurant fee alone.
            if (EditorHasContent())
            {
                editorTiers = ParseTiers(Tiers, out var tiersError);
                if (editorTiers is null)
                {
                    Error = tiersError;
                    return;
                }
            }

            if (editorTiers is null && restaurant is null)
            {
                Error = "Toplu uygulamak için kademeleri doldurun ya da restorandan alınan ücreti girin.";
                return;
            }

            // Validated tiers are turned back into Turkish-formatted texts, so the target rows get
            // normalised values such as "7,5".
            IReadOnlyList<(string UpTo, string Fee)>? tierTexts = editorTiers?
                .Select(t => (t.UpToKilometers?.ToString("0.##", Turkish) ?? "",
                              t.FeeAmount.ToString("0.##", Turkish))).ToList();
            foreach (var row in targets)
            {
                if (tierTexts is not null) row.SetTiers(tierTexts);
                if (restaurant is not null) row.RestaurantFeeText = Num(restaurant.Value);
            }
        }
        else
        {
            var package = ParseBulk(BulkPackageText, "paket ücreti", out var packageError);
            if (packageError is not null)
            {
                Error = packageError;
                return;
            }

            // The km text is read only in fixed per-km mode; in package mode any km text is
            // ignored.
            decimal? km = null;
            if (IsKmFixedMode)
            {
                km = ParseBulk(BulkKmText, "kilometre başına ücret", out var kmError);
                if (kmError is not null)
                {
                    Error = kmError;
                    return;
                }
            }

            // Example: with package "45" and km and restaurant blank, only PackageFeeText of the
            // selected rows becomes "45".
            if (package is null && km is null && restaurant is null)
            {
                Error = "Toplu uygulamak için en az bir ücret girin.";
                return;
            }

            foreach (var row in targets)
            {
                if (package is not null) row.PackageFeeText = Num(package.Value);
                if (km is not null) row.KmFeeText = Num(km.Value);
                if (restaurant is not null) row.RestaurantFeeText = Num(restaurant.Value);
            }
        }

        // Only row texts have changed at this point; nothing reaches the API until the fees are
        // saved.
        _services.Toasts.Info("Uygulandı", $"{targets.Count} satıra ücret yazıldı. Kaydetmek için Ücretleri Kaydet'e basın.");
    }

    /// <summary>Bir satırın kademelerini diğer işaretli satırlara kopyalar.</summary>
    private void ApplyTiersToSelected(PriceRowViewModel source)
    {
        Error = null;
        // The source row is excluded even when it is itself selected.
        var targets = Rows.Where(x => x.IsSelected && x != source).ToList();
        if (targets.Count == 0)
        {
            Error = "Kademeleri uygulamak için önce diğer satırları seçin.";
            return;
        }

        // The source tiers must pass full validation, but the raw texts are copied rather than the
        // parsed values.
        if (ParseTiers(source.TierRows, out var tiersError) is null)
        {
            Error = source.Name + ": " + tiersError;
            return;
        }

        var tiers = source.TierRows.Select(t => (t.UpToText, t.FeeText)).ToList();
        foreach (var row in targets)
            row.SetTiers(tiers);

        _services.Toasts.Info("Uygulandı", $"{source.Name} kademeleri {targets.Count} satıra yazıldı. Kaydetmek için Ücretleri Kaydet'e basın.");
    }

    [RelayCommand]
    private void ClearSelectedFees()
    {
        // Clears the texts only; rows left blank are skipped by SaveRowsAsync but rejected by
        // SaveWholeDistrictAsync.
        foreach (var row in Rows.Where(x => x.IsSelected))
        {
            row.PackageFeeText = "";
            row.KmFeeText = "";
            row.RestaurantFeeText = "";
            row.SetTiers([]);
        }
    }

    /// <summary>
    /// Returns null both for blank and for invalid input, so callers must check the error to tell
    /// them apart.
    /// </summary>
    private decimal? ParseBulk(string text, string label, out string? error)
    {
        error = null;
        if (string.IsNullOrWhiteSpace(text))
            return null;
        // ParseFee returns an error message or null, and any non-null result counts as invalid
        // here.
        if (ParseFee(text, label, out var fee) is not null)
        {
            error = $"Geçerli bir {label} girin.";
            return null;
        }

        return fee;
    }

    /// <summary>Genel mod: kuralı tüm bölgelere uygular; maaş modunda maaş planını kaydeder.</summary>
    private async Task<bool> SaveGeneralAsync()
    {
        // Salary mode saves only the salary plan and, optionally, the restaurant fee; the region
        // fee rules stay as they are.
        if (IsSalary)
            return await SaveSalaryAsync();

        // A blank restaurant fee is saved as 0.
        decimal restaurant = 0;
        if (BulkRestaurantText.Trim().Length > 0 && ParseFee(BulkRestaurantText, "Restorandan alınan ücret", out restaurant) is not null)
        {
            Error = "Geçerli bir restorandan alınan ücret girin.";
            return false;
        }

        RuleValues values;
        if (IsKmDynamicMode)
        {
            var tiers = ParseTiers(Tiers, out var tiersError);
            if (tiers is null)
            {
                Error = tiersError;
                return false;
            }
            // A dynamic rule carries its prices only in the tiers, so the flat fee and base fee
            // are 0.
            values = new RuleValues(2, 0, 2, tiers, 0, restaurant);
        }
        else
        {
            var package = 0m;
            var km = 0m;
            if (BulkPackageText.Trim().Length > 0 && ParseFee(BulkPackageText, "Paket ücreti", out package) is not null)
            {
                Error = "Geçerli bir paket ücreti girin.";
                return false;
            }
            if (IsKmFixedMode && BulkKmText.Trim().Length > 0 && ParseFee(BulkKmText, "Kilometre ücreti", out km) is not null)
            {
                Error = "Geçerli bir kilometre başına ücret girin.";
                return false;
            }

            // Unlike the table path, the general form requires the main fee of the current mode to
            // be greater than zero, while the other fees may be blank and then count as 0.
            if (IsPackageMode)
            {
                if (package <= 0m)
                {
                    Error = "Paket ücretini girin (0'dan büyük olmalıdır).";
                    return false;
                }
                values = new RuleValues(1, package, 1, null, 0, restaurant);
            }
            else
            {
                if (km <= 0m)
                {
                    Error = "Kilometre başına ücreti girin (0'dan büyük olmalıdır).";
                    return false;
                }
                // Per-km rule: Fee holds the per-kilometre price and BaseFee holds the optional
                // package part.
                values = new RuleValues(2, km, 1, null, package, restaurant);
            }
        }

        var failed = new List<string>();
        // Regions are written one after another, and a failure does not stop the remaining writes.
        foreach (var region in _regions)
        {
            var outcome = await Apply(region, values);
            if (!outcome.IsSuccess)
                failed.Add($"{region.District}: {outcome.Error}");
        }

        if (failed.Count > 0)
        {
            // Example: with 5 regions and 2 failures the message starts "3 kayıt kaydedildi, 2
            // kayıt kaydedilemedi:", followed by at most three failure details.
            Error = (failed.Count == _regions.Count ? "Kural kaydedilemedi. " : $"{_regions.Count - failed.Count} kayıt kaydedildi, {failed.Count} kayıt kaydedilemedi: ") + string.Join(" · ", failed.Take(3));
            return false;
        }

        var districtCount = _regions.Select(x => x.District).Distinct().Count();
        _services.Toasts.Success("Başarılı", $"Fiyat kuralı {districtCount} ilçeye uygulandı.");
        return true;
    }

    /// <summary>
    /// Maaş modu: maaş planı firmanın tüm kuryelerine uygulanır.
    /// Restorandan alınan ücret doluysa tüm bölgelerin mevcut kuralına yazılır.
    /// </summary>
    private async Task<bool> SaveSalaryAsync()
    {
        // Validation order: restaurant fee, period, then amount; the salary plan is sent only
        // after all three pass.
        decimal? restaurant = null;
        if (BulkRestaurantText.Trim().Length > 0)
        {
            if (ParseFee(BulkRestaurantText, "Restorandan alınan ücret", out var parsedRestaurantFee) is not null)
            {
                Error = "Geçerli bir restorandan alınan ücret girin.";
                return false;
            }
            restaurant = parsedRestaurantFee;
        }

        if (SalaryPeriod is null)
        {
            Error = "Maaş dönemi (günlük, haftalık veya aylık) seçin.";
            return false;
        }

        if (!ObreNia.Desktop.Validation.TurkishValidators.TryParseMoney(SalaryAmountText, out var amount) || amount <= 0m)
        {
            Error = "Geçerli bir maaş tutarı girin.";
            return false;
        }

        // Caps the amount at 999,999.99; for example, 1,000,000 is rejected with this message.
        if (amount > 999_999.99m)
        {
            Error = "Maaş tutarı en fazla 999.999,99 ₺ olabilir.";
            return false;
        }

        // Boş kurye listesi: backend, çağıranın firmasındaki tüm kuryelere uygular.
        var result = await _services.Api.SetSalaryPlansAsync(Array.Empty<Guid>(), SalaryPeriod, amount);
        if (!result.IsSuccess)
        {
            Error = result.Error;
            return false;
        }

        // The restaurant fee is written only after the salary plan has succeeded, so a failure
        // here leaves the plan saved and the message says so.
        if (restaurant is { } restaurantFee)
        {
            var failed = new List<string>();
            foreach (var region in _regions)
            {
                // Resends each region's current rule unchanged apart from the new restaurant fee.
                var outcome = await _services.Api.SetRuleAsync(
                    region.Id, region.PricingModel, region.FeeAmount ?? 0m, region.KilometerPricing,
                    region.Tiers, region.BaseFeeAmount, restaurantFee);
                if (!outcome.IsSuccess)
                    failed.Add($"{region.District}: {outcome.Error}");
            }

            if (failed.Count > 0)
            {
                Error = "Maaş planı kaydedildi ancak restorandan alınan ücret " + (failed.Count == _regions.Count ? "yazılamadı. " : $"{failed.Count} kayıtta yazılamadı: ") + string.Join(" · ", failed.Take(3));
                return false;
            }
        }

        _services.Toasts.Success("Başarılı", result.Message ?? "Maaş planı tüm kuryelere uygulandı.");
        return true;
    }

    /// <summary>"Kuralı Temizle": maaş modunda tüm kuryelerin maaş planını, aksi halde bölgelerin fiyatlandırma kuralını kaldırır.</summary>
    private async Task ClearAsync()
    {
        // The salary branch and the rule branch are exclusive: in salary mode the region rules are
        // left untouched.
        if (IsSalary)
        {
            // Boş periyot: tüm kuryelerin planı kalkar (backend). Yeni paketler bölge kuralına döner;
            // önceki planla alınan paketler snapshot'lanmış oldukları için değişmez.
            if (!await _services.Dialogs.ConfirmAsync(
                    "Maaş planı kaldırılsın mı?",
                    "Tüm kuryelerin maaş planı kaldırılır. Yeni paketler yeniden bölge fiyatlandırma kuralına göre hesaplanır; önceki paketler eski bilgileriyle kalır.",
                    "Evet, kaldır", destructive: true))
                return;

            // IsBusy is set only after confirmation, and the finally block resets it on every
            // exit, including the error return.
            IsBusy = true;
            try
            {
                // Called with an empty courier list and no period or amount, unlike the save call
                // in SaveSalaryAsync.
                var result = await _services.Api.SetSalaryPlansAsync(Array.Empty<Guid>());
                if (!result.IsSuccess)
                {
                    Error = result.Error;
                    return;
                }

                _services.Toasts.Success("Başarılı", result.Message ?? "Maaş planları kaldırıldı.");
                Close(true);
            }
            finally
            {
                IsBusy = false;
            }
            return;
        }

        var districtCount = _regions.Select(x => x.District).Distinct().Count();
        if (!await _services.Dialogs.ConfirmAsync(
                "Kural temizlensin mi?",
                districtCount == 1 ? "Bu ilçedeki fiyatlandırma kuralı kaldırılacak." : $"{districtCount} ilçenin fiyatlandırma kuralı kaldırılacak.",
                "Evet, temizle", destructive: true))
            return;

        IsBusy = true;
        try
        {
            var failed = new List<string>();
            foreach (var region in _regions)
            {
                // Boş model kural tanımını kaldırır.
                var outcome = await _services.Api.SetRuleAsync(region.Id, null, 0, 1, null, 0, null);
                if (!outcome.IsSuccess)
                    failed.Add($"{region.District}: {outcome.Error}");
            }

            // On failure the dialog stays open with up to three failure details; regions that were
            // already cleared stay cleared.
            if (failed.Count > 0)
            {
                Error = "Kural temizlenemedi. " + string.Join(" · ", failed.Take(3));
                return;
            }

            _services.Toasts.Success("Başarılı", "Fiyatlandırma kuralı temizlendi.");
            Close(true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task SaveAsync()
    {
        // Clears any earlier message so only errors from this attempt are shown.
        Error = null;

        if (IsGeneral)
        {
            // The general path has its own validation and reports errors through Error; the dialog
            // closes only when it returns true.
            IsBusy = true;
            try
            {
                if (await SaveGeneralAsync())
                    Close(true);
            }
            finally
            {
                IsBusy = false;
            }
            return;
        }

        // Rows are not ready while the catalogue loads, or if the dialog was opened without rows.
        if (IsLoadingRows || Rows.Count == 0)
        {
            Error = "Ücret tablosu henüz hazır değil.";
            return;
        }

        var built = new List<(PriceRowViewModel Row, RuleValues? Values)>();
        // Every row is validated before any API call, so one invalid row aborts the whole save
        // with nothing written.
        foreach (var row in Rows)
        {
            var values = TryBuild(row, out var error);
            if (error is not null)
            {
                Error = error;
                return;
            }
            built.Add((row, values));
        }

        // Blank rows are allowed, but at least one row must carry a fee.
        if (built.All(x => x.Values is null))
        {
            Error = "Kaydedilecek ücret girilmedi. En az bir satır için ücret girin.";
            return;
        }

        IsBusy = true;
        try
        {
            // Catalog mode has its own save path, because a district record may need to be split
            // into neighbourhood records.
            var saved = _catalogMode ? await SaveWholeDistrictAsync(built) : await SaveRowsAsync(built);
            if (!saved)
                return;

            _services.Toasts.Success("Başarılı", "İlçe ücretleri kaydedildi.");
            Close(true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Returns null with no error for a blank row, which is then skipped, and null with an error
    /// for an invalid one; a restaurant fee alone is not enough to make a row non-blank.
    /// </summary>
    private RuleValues? TryBuild(PriceRowViewModel row, out string? error)
    {
        error = null;

        decimal restaurant = 0;
        var hasRestaurant = row.RestaurantFeeText.Trim().Length > 0;
        if (hasRestaurant && ParseFee(row.RestaurantFeeText, "Restorandan alınan ücret", out restaurant) is not null)
        {
            error = $"{row.Name}: geçerli bir restorandan alınan ücret girin.";
            return null;
        }

        if (IsKmDynamicMode)
        {
            // In dynamic mode a row without tiers counts as blank, unless it carries a restaurant
            // fee, which is then an error.
            if (!row.HasTiers)
            {
                if (hasRestaurant)
                    error = $"{row.Name}: restorandan alınan ücret için önce mesafe kademelerini tanımlayın.";
                return null;
            }

            var tiers = ParseTiers(row.TierRows, out var tiersError);
            if (tiers is null)
            {
                error = $"{row.Name}: {tiersError}";
                return null;
            }

            return new RuleValues(2, 0, 2, tiers, 0, restaurant);
        }

        var hasPackage = row.PackageFeeText.Trim().Length > 0;
        // Km text counts only in fixed per-km mode, so in package mode a leftover km value is
        // ignored.
        var hasKm = IsKmFixedMode && row.KmFeeText.Trim().Length > 0;

        if (!hasPackage && !hasKm)
        {
            if (hasRestaurant)
                error = $"{row.Name}: restorandan alınan ücret için önce {(IsPackageMode ? "paket ücreti" : "paket veya kilometre ücreti")} girin.";
            return null;
        }

        decimal package = 0;
        decimal km = 0;
        if (hasPackage && ParseFee(row.PackageFeeText, "Paket ücreti", out package) is not null)
        {
            error = $"{row.Name}: geçerli bir paket ücreti girin.";
            return null;
        }
        if (hasKm && ParseFee(row.KmFeeText, "Kilometre ücreti", out km) is not null)
        {
            error = $"{row.Name}: geçerli bir kilometre başına ücret girin.";
            return null;
        }

        // In package mode the package fee must be greater than zero, so an entered "0" fails here.
        if (IsPackageMode)
        {
            if (package <= 0)
            {
                error = $"{row.Name}: paket ücreti 0'dan büyük olmalıdır.";
                return null;
            }

            return new RuleValues(1, package, 1, null, 0, restaurant);
        }

        // Example: in fixed per-km mode a row with package "20" and no km passes the blank check,
        // but km stays 0 and fails here; with package "20" and km "5" it becomes model 2 with Fee
        // 5 and BaseFee 20.
        if (km <= 0)
        {
            error = $"{row.Name}: kilometre başına ücret 0'dan büyük olmalıdır.";
            return null;
        }

        return new RuleValues(2, km, 1, null, package, restaurant);
    }

    /// <summary>
    /// Forwards the prepared values unchanged to SetRuleAsync for a single region.
    /// </summary>
    private Task<Models.ApiOutcome<bool>> Apply(RegionPricingDto target, RuleValues v) =>
        _services.Api.SetRuleAsync(target.Id, v.Model, v.Fee, v.KmPricing, v.Tiers, v.BaseFee, v.Restaurant);

    /// <summary>Kaydet akışının ortak gövdesi: her satırın kendi kuralını hedef bölgelerine uygular.</summary>
    private async Task<bool> SaveRowsAsync(List<(PriceRowViewModel Row, RuleValues? Values)> built)
    {
        var failed = new List<string>();
        var total = 0;
        // total counts attempted writes, so the partial-failure message can report how many
        // succeeded.
        foreach (var (row, values) in built)
        {
            if (values is null)
                continue;
            // A row can target more than one region, and the same values are written to each of
            // them.
            foreach (var region in row.Targets)
            {
                total++;
                var outcome = await Apply(region, values);
                if (!outcome.IsSuccess)
                    failed.Add($"{row.Name}: {outcome.Error}");
            }
        }

        // Returns true only if every attempted write succeeded.
        if (failed.Count == 0)
            return true;

        Error = (failed.Count == total ? "Ücretler kaydedilemedi. " : $"{total - failed.Count} kayıt kaydedildi, {failed.Count} kayıt kaydedilemedi: ") + string.Join(" · ", failed.Take(3));
        return false;
    }

    /// <summary>
    /// Katalog modu: tüm mahalleler için ücret bekler. Ücretler aynıysa ilçe kaydına tek seferde uygular;
    /// değilse mahalleleri ilçeye ekleyip her birine kendi ücretini uygular.
    /// </summary>
    private async Task<bool> SaveWholeDistrictAsync(List<(PriceRowViewModel Row, RuleValues? Values)> built)
    {
        // Unlike the plain row path, every catalogue neighbourhood must have a fee.
        var blank = built.Count(x => x.Values is null);
        if (blank > 0)
        {
            Error = $"{blank} mahalle için ücret girilmedi. Tüm mahalleler için ücret girin (Tümünü seçip toplu ücret uygulayabilirsiniz).";
            return false;
        }

        var first = _regions[0];
        // Identical keys mean one price for the whole district; the first row targets the district
        // record, so one write covers everything.
        if (built.Select(x => x.Values!.Key).Distinct().Count() == 1)
        {
            // Tüm mahallelerin ücreti aynı: ilçe kaydına tek seferde uygulanır.
            return await SaveRowsAsync([built[0]]);
        }

        // Different prices require neighbourhood records, so every catalogue name is registered
        // for the district before the rules are applied.
        var ensured = await _services.Api.SetRegionNeighborhoodsAsync(
            first.Province, first.District, built.Select(x => x.Row.Name).ToList());
        if (!ensured.IsSuccess)
        {
            Error = ensured.Error;
            return false;
        }

        // The region list is reloaded to get the ids of the neighbourhood records just registered.
        var list = await _services.Api.GetRegionsAsync();
        if (!list.IsSuccess)
        {
            Error = list.Error;
            return false;
        }

        // Province and district are compared as raw strings here, while neighbourhood names below
        // are matched through FoldKey.
        var created = list.Value!.Where(x => x.Province == first.Province && x.District == first.District).ToList();
        var failed = new List<string>();
        foreach (var (row, values) in built)
        {
            var target = created.FirstOrDefault(x =>
                ObreNia.Desktop.Validation.TurkishValidators.FoldKey(x.Neighborhood) ==
                ObreNia.Desktop.Validation.TurkishValidators.FoldKey(row.Name));
            if (target is null)
            {
                failed.Add($"{row.Name}: mahalle kaydı bulunamadı.");
                continue;
            }

            var outcome = await Apply(target, values!);
            if (!outcome.IsSuccess)
                failed.Add($"{row.Name}: {outcome.Error}");
        }

        // A neighbourhood without a matching record counts as a failure, but the other rows are
        // still written.
        if (failed.Count == 0)
            return true;

        Error = $"{built.Count - failed.Count} mahalle kaydedildi, {failed.Count} mahalle kaydedilemedi: " +
                string.Join(" · ", failed.Take(3));
        return false;
    }

    /// <summary>
    /// Returns an error message or null; the checks run in order: blank, format and parse,
    /// negative, then the MaxFee limit. Zero passes, and callers that need a positive fee check
    /// that themselves.
    /// </summary>
    private static string? ParseFee(string text, string label, out decimal fee)
    {
        fee = 0;
        var trimmed = text.Trim();
        if (trimmed.Length == 0)
            return label + " eksik.";
        if (!DecimalPattern.IsMatch(trimmed) || !ObreNia.Desktop.Validation.TurkishValidators.TryParseMoney(trimmed, out fee))
            return "Geçerli bir ücret girin.";
        if (fee < 0)
            return "Ücret negatif olamaz.";
        if (fee > ObreNia.Desktop.Validation.TurkishValidators.MaxFee)
            return "Ücret en fazla 999.999,99 ₺ olabilir.";
        return null;
    }

    /// <summary>
    /// Editördeki kademeleri doğrulayarak ayrıştırır: sınırlar artan sırada olmalı,
    /// son kademenin üst sınırı yoktur.
    /// </summary>
    private static List<PricingTierDto>? ParseTiers(IReadOnlyList<TierRowViewModel> tiers, out string? error)
    {
        error = null;
        if (tiers.Count == 0)
        {
            error = "Dinamik fiyatlandırma için en az bir kademe tanımlayın.";
            return null;
        }

        var result = new List<PricingTierDto>();
        // Starts at 0, so the first limit only has to be positive, and each later limit must be
        // strictly greater than the one before.
        decimal previousLimit = 0;
        for (var i = 0; i < tiers.Count; i++)
        {
            var tier = tiers[i];
            if (ParseFee(tier.FeeText, "Kademe ücreti", out var fee) is { } feeIssue)
            {
                // The "missing" message from ParseFee is kept as it is, while every other fee
                // problem becomes one generic message.
                error = feeIssue == "Kademe ücreti eksik." ? feeIssue : "Her kademe için geçerli bir ücret girin.";
                return null;
            }

            decimal? limit = null;
            // Only the last tier may leave its upper limit empty; any text in the last row's limit
            // is ignored.
            if (i < tiers.Count - 1)
            {
                var text = tier.UpToText.Trim();
                if (text.Length == 0)
                {
                    error = "Kademe sınırı eksik.";
                    return null;
                }

                if (!DecimalPattern.IsMatch(text) || !ObreNia.Desktop.Validation.TurkishValidators.TryParseMoney(text, out var parsed) || parsed <= 0)
                {
                    error = "Son kademeden önceki kademelere geçerli bir üst sınır kilometresi girin.";
                    return null;
                }

                // A limit of 999 is accepted and 999.5 is rejected.
                if (parsed > 999)
                {
                    error = "Kademe üst sınırı en fazla 999 km olabilir.";
                    return null;
                }

                if (parsed <= previousLimit)
                {
                    error = "Kademe sırası hatalı: üst sınırlar artan sırada olmalıdır.";
                    return null;
                }

                previousLimit = parsed;
                limit = parsed;
            }

            result.Add(new PricingTierDto(limit, fee));
        }

        return result;
    }

    /// <summary>
    /// Holds the values for one SetRuleAsync call; the Key property exists because record equality
    /// would compare the Tiers list by reference and not by content.
    /// </summary>
    private sealed record RuleValues(int Model, decimal Fee, int KmPricing, List<PricingTierDto>? Tiers, decimal BaseFee, decimal Restaurant)
    {
        // Aynı değerler (ve kademeler) aynı anahtarı üretir; ilçe kaydedilirken tek bir ücret birden fazla mahalleye yayılır.
        public string Key =>
            $"{Model}|{Fee}|{KmPricing}|{BaseFee}|{Restaurant}|{string.Join(",", (Tiers ?? []).Select(t => $"{t.UpToKilometers}:{t.FeeAmount}"))}";
    }
}
