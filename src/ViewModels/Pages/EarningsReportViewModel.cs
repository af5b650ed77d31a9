/*
 * Builds an earnings report for a date range from per-courier figures and restaurant charges,
 * turning them into display strings for delivered packages, revenue, courier cost, profit,
 * per-package average and kilometers, plus a courier table. LoadReportAsync queries couriers
 * first, then restaurants, and updates the shown values only after both calls succeed. Print then
 * reads those same strings and table rows to build HTML KPI blocks and a table, so a printout
 * shows the last successful load, or the zero defaults if nothing has loaded yet.
 */
using System.Globalization;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using ObreNia.Desktop.Services;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Pages;

/// <summary>Kazanç Raporu — yalnızca toplamlar ve kurye tablosu.</summary>
public sealed partial class EarningsReportViewModel : ReportBaseViewModel
{
    public EarningsReportViewModel(AppServices services)
        : base(services)
    {
        Table = new TableViewModel<EarningRowViewModel>(r => r.Name, 10);
    }

    public override string Title => "Kazanç Raporu";
    public override string Description => "Seçilen tarih aralığında teslim edilen paketler ve kurye kazançları";
    public override bool ShowQuickRanges => false;

    public TableViewModel<EarningRowViewModel> Table { get; }

    [ObservableProperty]
    private string _deliveredText = "0";

    [ObservableProperty]
    private string _earningText = Format.Money(0);

    [ObservableProperty]
    private string _revenueText = Format.Money(0);

    [ObservableProperty]
    private string _revenueCaption = "";

    [ObservableProperty]
    private string _expenseText = Format.Money(0);

    [ObservableProperty]
    private string _expenseCaption = "";

    [ObservableProperty]
    private string _profitText = Format.Money(0);

    [ObservableProperty]
    private string _profitCaption = "Ciro − kurye gideri";

    [ObservableProperty]
    private string _averageText = Format.Money(0);

    [ObservableProperty]
    private string _kmText = "0,0";

    [ObservableProperty]
    private string _kmCaption = "";

    /// <summary>
    /// Both API calls finish before any bound property is assigned, so a failure on either leaves
    /// every total and the table from the previous run together.
    /// </summary>
    protected override async Task LoadReportAsync(DateOnly from, DateOnly to)
    {
        var response = await Services.Api.GetCouriersAsync(from, to);
        if (!response.IsSuccess)
        {
            ErrorMessage = response.Error;
            return; // önceki tablo/toplam ekranda kalır
        }

        var items = response.Value!;
        var delivered = items.Sum(x => x.DeliveredCount);
        var earning = items.Sum(x => x.GrossEarning);
        var salary = items.Sum(x => x.SalaryAccrued);

        // Ciro = restoranlardan alınan ücretler toplamı; kurye ve maaş gideri ayrı.
        var restaurantResponse = await Services.Api.GetRestaurantsAsync(from, to);
        // A failed restaurant call is reported like a failed courier call, so no profit is shown
        // without its revenue.
        if (!restaurantResponse.IsSuccess)
        {
            ErrorMessage = restaurantResponse.Error;
            return; // önceki tablo/toplam ekranda kalır
        }
        var revenue = restaurantResponse.IsSuccess
            ? restaurantResponse.Value!.Sum(x => x.ChargedAmount)
            : 0m;

        RevenueText = Format.Money(revenue);
        // The explanatory caption appears only when there were deliveries but no revenue.
        RevenueCaption = revenue <= 0 && delivered > 0
            ? "Restorandan alınan ücret tanımlı değil ya da henüz tahsil edilmedi"
            : "Restorandan alınan ücretler";

        // Courier cost is package earnings plus accrued salary; for example, 900 earned and 300
        // salary gives 1200.
        ExpenseText = Format.Money(earning + salary);
        ExpenseCaption = $"Paket kazancı {Format.Money(earning)} + maaş {Format.Money(salary)}";
        // Profit subtracts both cost parts from revenue; for example, revenue 2000, earnings 900
        // and salary 300 give 800, and the result can be negative.
        ProfitText = Format.Money(revenue - earning - salary);

        var km = items.Sum(x => x.BillableKilometers);
        DeliveredText = delivered.ToString();
        EarningText = Format.Money(earning);

        // Pending packages are left out of the divisor. For example, 50 delivered with 10 pending
        // gives 40, and with a cost of 1200 the average is 30.00. When no paid packages remain, 0
        // is shown instead of dividing.
        var paidPackages = items.Sum(x => x.DeliveredCount - x.PendingCount);
        AverageText = Format.Money(paidPackages > 0 ? Math.Round((earning + salary) / paidPackages, 2, MidpointRounding.AwayFromZero) : 0);
        // Kilometers use Turkish number formatting, so the decimal separator is a comma.
        var tr = CultureInfo.GetCultureInfo("tr-TR");
        KmText = km.ToString("N1", tr);
        // The per-package figure divides by all delivered packages, including pending ones. For
        // example, 120 km over 48 packages shows "2,5".
        KmCaption = "Paket başı ortalama: " + (delivered > 0 ? (km / delivered).ToString("N1", tr) : "0,0") + " km";

        // Couriers are listed from the highest total cost to the lowest, counting both earnings
        // and salary.
        Table.SetItems(items.OrderByDescending(x => x.GrossEarning + x.SalaryAccrued).Select(x => new EarningRowViewModel(x)));
    }

    [RelayCommand]
    private void Print()
    {
        // Each table row becomes six text cells in the same order as the header labels passed to
        // the report table below.
        var rows = Table.All.Select(r => (IReadOnlyList<string>)new[]
        {
            r.Name, r.Delivered.ToString(), r.EarningText, r.AveragePerPackage, r.KmText, r.AverageKm
        });

        var body = Services.Reports.Kpi("Teslim Edilen Paket", DeliveredText)
                 + Services.Reports.Kpi("Ciro (Restorandan Alınan)", RevenueText)
                 + Services.Reports.Kpi("Kurye Gideri", ExpenseText)
                 + Services.Reports.Kpi("Firma Kazancı", ProfitText)
                 + Services.Reports.Kpi("Paket Başı Ortalama", AverageText)
                 + Services.Reports.Kpi("Toplam Kilometre", KmText + " km")
                 + Services.Reports.Table(
                     new[] { "Kurye", "r:Teslim Edilen", "r:Kurye Kazancı", "r:Paket Başı Ortalama", "r:Kilometre", "r:Paket Başı Ort. KM" },
                     rows,
                     false);

        PrintHtml("Kazanç Raporu", body);
    }
}

/// <summary>
/// This immutable record holds a name, two display strings and a fractional value, with value-based
/// equality.
/// </summary>
public sealed record PerfItem(string Name, string PrimaryText, string SecondaryText, double Fraction);
