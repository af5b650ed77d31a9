using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Pages;

/// <summary>Shared base for date-range reports: exposes 'from' and 'to' DateTimes bound to DatePickers plus quick-range buttons.</summary>
public abstract partial class ReportBaseViewModel : PageViewModel
{
    [ObservableProperty] private DateTime? _fromDate;
    [ObservableProperty] private DateTime? _toDate;

    protected abstract Task LoadReportAsync(DateOnly from, DateOnly to);

    protected ReportBaseViewModel(AppServices services) : base(services)
    {
        var today = Clock.IstanbulToday;
        // The default range is the last seven days including today, on the Istanbul calendar.
        FromDate = today.AddDays(-6).ToDateTime(TimeOnly.MinValue);
        ToDate = today.ToDateTime(TimeOnly.MinValue);
    }

    /// <summary>The quick-range command row isn't useful for a point-in-time snapshot;
    /// subclasses override this to hide it.</summary>
    public virtual bool ShowQuickRanges => true;

    public string RangeText => $"{Format.Date(From)} – {Format.Date(To)}";

    protected DateOnly From => Normalize().From;
    protected DateOnly To => Normalize().To;

    private (DateOnly From, DateOnly To) Normalize()
    {
        var today = Clock.IstanbulToday;
        // An empty picker falls back to the default seven-day window ending today.
        var f = FromDate is { } df ? DateOnly.FromDateTime(df) : today.AddDays(-6);
        var t = ToDate is { } tt ? DateOnly.FromDateTime(tt) : today;
        // Swaps a reversed range, so callers always get From <= To without the pickers being
        // changed.
        return t < f ? (t, f) : (f, t);
    }

    public override Task ActivateAsync() => ApplyAsync();

    [RelayCommand]
    private Task ApplyAsync() => LoadAsync(async () =>
    {
        var (from, to) = Normalize();
        await LoadReportAsync(from, to);
        // Raised after loading, since RangeText is computed from the pickers and has no change
        // notification of its own.
        OnPropertyChanged(nameof(RangeText));
        return null;
    });

    [RelayCommand]
    private Task ThisWeekAsync()
    {
        // Monday of the chosen "from" week .. the current "to" date
        var f = From;
        // Days back to Monday: DayOfWeek counts Sunday as 0, so adding 6 mod 7 maps Monday to 0
        // and Sunday to 6. A Sunday the 14th steps back 6 days to Monday the 8th.
        var monday = f.AddDays(-(((int)f.DayOfWeek + 6) % 7));
        FromDate = monday.ToDateTime(TimeOnly.MinValue);
        ToDate = To.ToDateTime(TimeOnly.MinValue);
        return ApplyAsync();
    }

    [RelayCommand]
    private Task ThisMonthAsync()
    {
        var f = From;
        FromDate = new DateTime(f.Year, f.Month, 1);
        ToDate = To.ToDateTime(TimeOnly.MinValue);
        return ApplyAsync();
    }

    [RelayCommand]
    private Task LastMonthAsync()
    {
        // Quick ranges anchor on the chosen "from" date rather than today, so they move relative
        // to what the user already picked.
        var f = From;
        var firstOfThisMonth = new DateTime(f.Year, f.Month, 1);
        var first = firstOfThisMonth.AddMonths(-1);
        FromDate = first;
        // Last day of the previous month: the first of the following month minus one day, so 28,
        // 29, 30 or 31 comes out right.
        ToDate = first.AddMonths(1).AddDays(-1);
        return ApplyAsync();
    }

    /// <summary>Fee can be null; a placeholder is shown then.</summary>
    protected static string Fee(decimal? fee) => fee is { } f ? Format.Money(f) : "Hesaplanıyor";

    /// <summary>Km can be null; a placeholder is shown then.</summary>
    protected static string Km(decimal? km) => km is { } v ? Format.Km(v) : "Hesaplanıyor";

    protected async Task SaveWorkbookAsync(string fileName, byte[] bytes)
    {
        var path = await Services.Files.SaveAsync(fileName, bytes, "xlsx");
        // A null path means nothing was saved, so no toast is shown.
        if (path == null) return;
        Services.Toasts.Info("Rapor kaydedildi", path, "Aç", () => Services.Files.OpenPath(path));
    }

    protected void PrintHtml(string title, string bodyHtml)
    {
        var html = Services.Reports.PrintPage(title, RangeText, bodyHtml);
        // A null result means the temp page could not be opened, and only then is an error shown.
        if (Services.Files.OpenTemp("rapor.html", Encoding.UTF8.GetBytes(html)) == null)
            Services.Toasts.Error("Yazdırılamadı", "Rapor tarayıcıda açılamadı.");
    }
}

/// <summary>One child-report row: a time, address, km and fee (possibly a "Hesaplanıyor" placeholder).</summary>
public sealed record ReportLineItem(string Time, string Address, string Km, string Fee);

/// <summary>One restaurant's collapsible block: its report row with the child line items (as <see cref="ReportLineItem"/>) beneath it when expanded; the header shows the
/// restaurant name, its address and the totals.</summary>
public sealed partial class RestaurantGroupViewModel : ViewModelBase
{
    [ObservableProperty] private bool _isExpanded;

    public RestaurantGroupViewModel(RestaurantReportDto report)
    {
        Report = report;
        // Lines are built once here and do not follow later changes to the report.
        Lines = report.Orders.Select(l => new ReportLineItem(
            Format.DateTime(l.DeliveredAtUtc),
            l.DeliveryAddress,
            l.Kilometers is { } v ? Format.Km(v) : "Hesaplanıyor",
            l.PackageFee is { } fee ? Format.Money(fee) : "Hesaplanıyor")).ToList();
    }

    public RestaurantReportDto Report { get; }
    public string Name => Report.RestaurantName;
    public string Address => Report.Address ?? "";
    public List<ReportLineItem> Lines { get; }
    public string SummaryText => $"{Report.DeliveredCount} paket · {Format.Km(Report.TotalKilometers)} · {Format.Money(Report.TotalPayout)}";
    public string TotalText => "Mağaza Toplamı: " + SummaryText;

    [RelayCommand]
    private void Toggle() => IsExpanded = !IsExpanded;
}
