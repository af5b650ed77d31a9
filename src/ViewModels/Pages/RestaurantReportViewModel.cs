/*
 * Holds the raw per-store report rows and narrows them by the chosen store and a Turkish-culture
 * text search. It rebuilds the grouped list and the summary strings whenever the data, the store
 * choice or the search changes. ActivateAsync refills the store picker before running the base
 * activation. LoadReportAsync replaces the rows and reapplies the filter. Export reads the
 * filtered rows, and print reads the current groups and total strings, so both follow what is on
 * screen.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.Services.UI;
using ObreNia.Desktop.ViewModels.Dialogs;

namespace ObreNia.Desktop.ViewModels.Pages;

/// <summary>Filtreli mağaza raporu; her mağaza altında o mağazanın teslimatları.</summary>
public sealed partial class RestaurantReportViewModel : ReportBaseViewModel
{
    public ObservableCollection<RestaurantGroupViewModel> Groups { get; } = [];
    /// <summary>
    /// Unfiltered result of the last successful load; a failed load leaves it untouched.
    /// </summary>
    private List<RestaurantReportDto> _data = [];

    [ObservableProperty] private string _storeCount = "0";
    [ObservableProperty] private string _deliveredCount = "0";
    [ObservableProperty] private string _totalKm = Format.Km(0m);
    [ObservableProperty] private string _totalPayout = Format.Money(0m);
    [ObservableProperty] private string _totalCharged = Format.Money(0m);
    public ObservableCollection<StoreOption> StoreOptions { get; } = [];
    /// <summary>
    /// A Guid.Empty id marks "all stores": Filtered and HasFilter treat it as no store filter.
    /// </summary>
    private static readonly StoreOption AllStores = new(Guid.Empty, "Tüm mağazalar");
    [ObservableProperty] private StoreOption? _selectedStore;
    [ObservableProperty] private string _search = "";
    [ObservableProperty] private string _filterCaption = "";

    public RestaurantReportViewModel(AppServices services) : base(services) { }

    public override string Title => "Mağaza Raporu";
    public override string Description => "Mağazalara göre teslim edilen paketler, kilometre ve paket ücretleri";
    public bool IsEmpty => Groups.Count == 0;

    public override async Task ActivateAsync()
    {
        // Şirketin tüm mağazaları (yalnız raporda geçenler değil).
        var stores = await Services.Api.ListRestaurantsAsync();
        // Captured before the list is rebuilt so the previous choice can be found again by id; a
        // store no longer listed falls back to AllStores.
        var keep = SelectedStore?.Id ?? Guid.Empty;                       // yeniden etkinleştirmede seçimi koru
        StoreOptions.Clear();
        StoreOptions.Add(AllStores);
        // If the call fails, the picker holds only the all-stores entry.
        if (stores.IsSuccess)
            foreach (var r in stores.Value.OrderBy(x => x.BusinessName, StringComparer.Create(CultureInfo.GetCultureInfo("tr-TR"), true)))
                StoreOptions.Add(new StoreOption(r.Id, r.BusinessName));
        // Assigning SelectedStore runs OnSelectedStoreChanged, so Apply runs here against whatever
        // _data already holds.
        SelectedStore = StoreOptions.FirstOrDefault(x => x.Id == keep) ?? AllStores;
        await base.ActivateAsync();
    }

    public bool HasFilter => !string.IsNullOrWhiteSpace(Search) || SelectedStore is { } selected && selected.Id != Guid.Empty;

    /// <summary>Seçili mağaza varsa önce ona indir, arama metnini uygula.</summary>
    private IReadOnlyList<RestaurantReportDto> Filtered()
    {
        // With no specific store this returns _data itself rather than a copy.
        var list = SelectedStore is { } s && s.Id != Guid.Empty
            ? _data.Where(x => x.RestaurantId == s.Id).ToList()
            : _data;
        // Trimming makes a whitespace-only search behave like no search.
        var q = Search.Trim();
        if (q.Length == 0) return list;
        var tr = CultureInfo.GetCultureInfo("tr-TR");
        // Matches within name, a space, then address, ignoring case under Turkish rules, so
        // "istanbul" finds "İSTANBUL".
        return list.Where(x => tr.CompareInfo.IndexOf(x.RestaurantName + " " + x.Address, q,
            System.Globalization.CompareOptions.IgnoreCase) >= 0).ToList();
    }

    /// <summary>
    /// Rebuilds the groups and sums the totals from the same filtered rows; e.g. two stores with 12
    /// and 8 deliveries give DeliveredCount "20".
    /// </summary>
    private void Apply()
    {
        var filtered = Filtered();
        Groups.Clear();
        foreach (var r in filtered) Groups.Add(new RestaurantGroupViewModel(r));
        StoreCount = filtered.Count.ToString();
        DeliveredCount = filtered.Sum(x => x.DeliveredCount).ToString();
        TotalKm = Format.Km(filtered.Sum(x => x.TotalKilometers));
        TotalPayout = Format.Money(filtered.Sum(x => x.TotalPayout));
        TotalCharged = Format.Money(filtered.Sum(x => x.ChargedAmount));
        // E.g. 3 of 10 stores shown gives "3 / 10 mağaza gösteriliyor"; it is empty when no filter
        // is active.
        FilterCaption = HasFilter ? $"{filtered.Count} / {_data.Count} mağaza gösteriliyor" : "";
        // Both are computed properties, so their change notices are raised by hand after the
        // collection changes.
        OnPropertyChanged(nameof(HasFilter));
        OnPropertyChanged(nameof(IsEmpty));
    }

    partial void OnSelectedStoreChanged(StoreOption? value) => Apply();
    partial void OnSearchChanged(string value) => Apply();

    protected override async Task LoadReportAsync(DateOnly from, DateOnly to)
    {
        var outcome = await Services.Api.GetRestaurantsAsync(from, to);
        // On failure the previous rows and groups stay on screen alongside the error.
        if (!outcome.IsSuccess) { ErrorMessage = outcome.Error; return; }
        _data = outcome.Value;
        Apply();
    }

    [RelayCommand]
    private void ClearSearch()
    {
        Search = "";
        // Each assignment triggers Apply through its change hook.
        SelectedStore = AllStores;
    }

    [RelayCommand]
    private async Task ExportAsync()
    {
        var data = Filtered();
        // An empty filtered set produces a toast and no file.
        if (data.Count == 0) { Services.Toasts.Error("Aktarılamadı", "Aktarılacak mağaza bulunamadı."); return; }
        await SaveWorkbookAsync($"magaza-raporu-{From:yyyyMMdd}-{To:yyyyMMdd}.xlsx", XlsxBytes(data));
    }

    /// <summary>Tek mağazanın teslimatlarını Excel'e aktarır.</summary>
    [RelayCommand]
    private async Task ExportStoreAsync(RestaurantGroupViewModel? group)
    {
        if (group is null) return;
        // Each character that is not a letter or digit becomes '-', and only the ends are trimmed;
        // e.g. "Cafe Nar & Co" gives "cafe-nar---co".
        var slug = new string(group.Name.Select(c => char.IsLetterOrDigit(c) ? char.ToLowerInvariant(c) : '-').ToArray()).Trim('-');
        await SaveWorkbookAsync($"magaza-{slug}-{From:yyyyMMdd}-{To:yyyyMMdd}.xlsx", XlsxBytes([group.Report]));
    }

    private byte[] XlsxBytes(IEnumerable<RestaurantReportDto> data) =>
        XlsxWorkbook.Build("Mağaza Raporu", Services.Reports.RestaurantRows(data));

    [RelayCommand]
    private void Print()
    {
        var body = new StringBuilder();
        // Uses the already formatted total strings and the current Groups, so the printout matches
        // the last Apply.
        body.Append(Services.Reports.Kpi("Mağaza", StoreCount) + Services.Reports.Kpi("Teslim Edilen Paket", DeliveredCount) +
                    Services.Reports.Kpi("Toplam Kilometre", TotalKm) + Services.Reports.Kpi("Toplam Paket Ücreti", TotalPayout) +
                    Services.Reports.Kpi("Mağazalardan Alınan Ücret", TotalCharged));
        foreach (var g in Groups)
        {
            body.Append(Services.Reports.Heading($"{g.Name} — {g.Address}"));
            body.Append(Services.Reports.Table(["Teslim Zamanı", "Adres", "r:Kilometre", "r:Paket Ücreti"],
                g.Lines.Select(l => (IReadOnlyList<string>)[l.Time, l.Address, l.Km, l.Fee])
                    .Append([$"Mağaza Toplamı", $"{g.Report.DeliveredCount} paket", Format.Km(g.Report.TotalKilometers), Format.Money(g.Report.TotalPayout)]), true));
        }
        PrintHtml("Mağaza Raporu", body.ToString());
    }
}
