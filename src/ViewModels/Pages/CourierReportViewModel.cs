/*
 * Builds the per-courier delivery report page for a date range and exposes it for screen, Excel
 * export and HTML printing. The base report class calls LoadReportAsync with the chosen dates.
 * That method keeps the raw DTO list in _data, wraps each courier in an expandable
 * CourierGroupViewModel with preformatted line strings, and fills the summed KPI properties.
 * Export works from _data, while Print rebuilds its HTML from the already formatted KPI strings
 * and group lines, so both reflect the last successful load.
 */
using System.Collections.ObjectModel;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.UI;
using ObreNia.Desktop.ViewModels.Dialogs;

namespace ObreNia.Desktop.ViewModels.Pages;

/// <summary>
/// Each field is already a display string, so screen and print show the same text.
/// </summary>
public sealed record CourierLineItem(string Opened, string Accepted, string Arrived, string PickedUp, string Delivered, string Address, string Km, string Fee);

public sealed partial class CourierGroupViewModel : ViewModelBase
{
    /// <summary>
    /// The page passes this callback in, so each group can open the work-info dialog without
    /// holding the dialog service itself.
    /// </summary>
    private readonly Func<CourierGroupViewModel, Task> _showWorkInfo;
    [ObservableProperty] private bool _isExpanded;

    public CourierGroupViewModel(CourierDetailReportDto report, Func<CourierGroupViewModel, Task> showWorkInfo)
    {
        Report = report;
        _showWorkInfo = showWorkInfo;
        // Missing accept, arrival and pickup times show "–", and a missing distance or fee shows
        // "Hesaplanıyor". The delivery time is formatted without a null check and with the full
        // date-time format.
        Lines = report.Orders.Select(l => new CourierLineItem(
            Format.DateTimeShort(l.OrderOpenedAtUtc),
            l.AcceptedAtUtc is not null ? Format.DateTimeShort(l.AcceptedAtUtc.Value) : "–",
            l.ArrivedAtRestaurantAtUtc is not null ? Format.DateTimeShort(l.ArrivedAtRestaurantAtUtc.Value) : "–",
            l.PickedUpAtUtc is not null ? Format.DateTimeShort(l.PickedUpAtUtc.Value) : "–",
            Format.DateTime(l.DeliveredAtUtc),
            l.DeliveryAddress,
            l.Kilometers is not null ? Format.Km(l.Kilometers.Value) : "Hesaplanıyor",
            l.PackageFee is not null ? Format.Money(l.PackageFee.Value) : "Hesaplanıyor"
        )).ToList();
    }

    public CourierDetailReportDto Report { get; }
    public string Name => Report.CourierName;
    public List<CourierLineItem> Lines { get; }
    public string SummaryText => $"{Report.DeliveredCount} paket · {Format.Km(Report.TotalKilometers)} · {Format.Money(Report.TotalPayout)}";
    public bool HasLines => Lines.Count > 0;

    [RelayCommand] private void Toggle() => IsExpanded = !IsExpanded;
    [RelayCommand] private Task WorkInfo() => _showWorkInfo(this);
}

public sealed partial class CourierReportViewModel : ReportBaseViewModel
{
    public CourierReportViewModel(AppServices services) : base(services) { }
    public override string Title => "Kurye Raporu";
    public override string Description => "Kurye bazında paket süreleri, vardiyalar, uygulama girişleri ve ödemeler";

    public ObservableCollection<CourierGroupViewModel> Groups { get; } = [];
    /// <summary>
    /// This list holds the raw DTOs from the last successful load and feeds the Excel export.
    /// </summary>
    private List<CourierDetailReportDto> _data = [];

    [ObservableProperty] private string _courierCount = "0";
    [ObservableProperty] private string _deliveredCount = "0";
    [ObservableProperty] private string _totalKm = Format.Km(0);
    [ObservableProperty] private string _totalPayout = Format.Money(0);
    [ObservableProperty] private string _totalSalary = Format.Money(0);

    public bool IsEmpty => Groups.Count == 0;

    protected override async Task LoadReportAsync(DateOnly from, DateOnly to)
    {
        var r = await Services.Api.GetCourierDetailAsync(from, to);
        // On failure the method returns early, so the groups, totals and _data from the previous
        // load stay on screen.
        if (!r.IsSuccess) { ErrorMessage = r.Error; return; }
        _data = r.Value;
        Groups.Clear();
        foreach (var x in _data) Groups.Add(new CourierGroupViewModel(x, ShowWorkInfoAsync));
        CourierCount = _data.Count.ToString();
        // Totals are summed across couriers; with an empty result they become 0 and the
        // zero-formatted km and money values.
        DeliveredCount = _data.Sum(x => x.DeliveredCount).ToString();
        TotalKm = Format.Km(_data.Sum(x => x.TotalKilometers));
        TotalPayout = Format.Money(_data.Sum(x => x.TotalPayout));
        TotalSalary = Format.Money(_data.Sum(x => x.SalaryAmount));
        // Groups is changed in place and IsEmpty is a computed property, so its change
        // notification has to be raised by hand after rebuilding.
        OnPropertyChanged(nameof(IsEmpty));
    }

    private Task ShowWorkInfoAsync(CourierGroupViewModel group) =>
        Services.Dialogs.ShowAsync(new WorkInfoDialogViewModel(group.Report));

    [RelayCommand]
    private Task ExportAsync()
    {
        var bytes = XlsxWorkbook.Build("Kurye Raporu", Services.Reports.CourierDetailRows(_data));
        // The file name embeds the range as yyyyMMdd, for example
        // kurye-raporu-20240101-20240131.xlsx.
        return SaveWorkbookAsync($"kurye-raporu-{From:yyyyMMdd}-{To:yyyyMMdd}.xlsx", bytes);
    }

    [RelayCommand]
    private void Print()
    {
        var sb = new StringBuilder();
        sb.Append(Services.Reports.Kpi("Kurye", CourierCount) + Services.Reports.Kpi("Teslim Edilen Paket", DeliveredCount)
            + Services.Reports.Kpi("Toplam Kilometre", TotalKm) + Services.Reports.Kpi("Toplam Paket Ücreti", TotalPayout)
            + Services.Reports.Kpi("Kurye Maaşları", TotalSalary));
        foreach (var g in Groups)
        {
            sb.Append(Services.Reports.Heading(g.Name + " — " + g.SummaryText));
            // The header list and each row array must keep the same eight columns in the same
            // order.
            sb.Append(Services.Reports.Table(new List<string> { "Açılış", "Kabul", "Varış", "Alma", "Teslim", "Adres", "r:Kilometre", "r:Paket Ücreti" },
                g.Lines.Select(l => (IReadOnlyList<string>)new[] { l.Opened, l.Accepted, l.Arrived, l.PickedUp, l.Delivered, l.Address, l.Km, l.Fee }).ToList()));
        }
        PrintHtml("Kurye Raporu", sb.ToString());
    }
}
