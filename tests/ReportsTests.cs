/*
 * Checks the report pages over demo services whose save dialog is answered by PickedFiles. It
 * covers the range shortcuts and filter bar, the figures each report shows, the store report's
 * groups and filters, and the xlsx and HTML outputs. Spreadsheets are opened with ClosedXML from
 * the path the save dialog chose. Printed pages are read from the HTML file the print writes under
 * the temp folder. Each OpenAsync call builds its own services, so pages in one test share no
 * data.
 */
using System.Net;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using ClosedXML.Excel;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.ViewModels.Dialogs;
using ObreNia.Desktop.ViewModels.Pages;
using ObreNia.Desktop.Views.Common;
using ObreNia.Desktop.Views.Pages;

namespace ObreNia.Desktop.Tests;

public class ReportsTests
{
    /// <summary>
    /// Builds services, creates the page for key through PageFactory, checks its type and activates
    /// it so its first load has run.
    /// </summary>
    private static async Task<(AppServices Services, T Page)> OpenAsync<T>(string key) where T : PageViewModel
    {
        var services = PickedFiles.Services();
        var page = Assert.IsType<T>(PageFactory.Create(key, services));
        await page.ActivateAsync();
        return (services, page);
    }

    /// <summary>Runs a print with no opener on PATH and gives the page it wrote, decoded.</summary>
    private static string Printed(Action print)
    {
        var folder = Path.Combine(Path.GetTempPath(), "ObreNia");
        Directory.CreateDirectory(folder);
        // The rapor.html files already present are listed first, so the one written by this print
        // can be told apart from those left by earlier prints.
        var earlier = Directory.GetFiles(folder, "rapor.html", SearchOption.AllDirectories);
        var path = Environment.GetEnvironmentVariable("PATH");
        // With PATH empty, no program can be found to open the page. The finally block puts PATH
        // back even if the print throws.
        Environment.SetEnvironmentVariable("PATH", "");
        try { print(); }
        finally { Environment.SetEnvironmentVariable("PATH", path); }
        // Single fails the test unless exactly one new rapor.html appeared.
        var file = Directory.GetFiles(folder, "rapor.html", SearchOption.AllDirectories).Except(earlier).Single();
        // Decoding turns HTML entities back into text, so assertions can use names and the ₺ sign
        // as written.
        return WebUtility.HtmlDecode(File.ReadAllText(file));
    }

    /// <summary>
    /// Split returns one more piece than the number of matches: "a&lt;tr&gt;b&lt;tr&gt;" gives
    /// three pieces, so the count is 2. Only exact matches count, so a tag written "&lt;tr
    /// class=...&gt;" is not counted as "&lt;tr&gt;".
    /// </summary>
    private static int Count(string text, string part) => text.Split(part).Length - 1;

    [AvaloniaFact]
    public async Task Range_commands_apply_this_week_this_month_and_last_month()
    {
        var (_, page) = await OpenAsync<CourierReportViewModel>("report-couriers");

        page.FromDate = new DateTime(2026, 3, 18);
        page.ToDate = new DateTime(2026, 3, 25);
        await page.ApplyCommand.ExecuteAsync(null);
        // The range text is day.month.year for each end, joined by an en dash.
        Assert.Equal("18.03.2026 – 25.03.2026", page.RangeText);

        // By the expected texts, this week and this month keep the same end day and start on the
        // week's Monday and on the 1st. Last month spans the whole previous month and moves ToDate
        // to that month's last day.
        await page.ThisWeekCommand.ExecuteAsync(null);
        Assert.Equal("16.03.2026 – 25.03.2026", page.RangeText);
        await page.ThisMonthCommand.ExecuteAsync(null);
        Assert.Equal("01.03.2026 – 25.03.2026", page.RangeText);
        await page.LastMonthCommand.ExecuteAsync(null);
        Assert.Equal("01.02.2026 – 28.02.2026", page.RangeText);
        Assert.Equal(new DateTime(2026, 2, 28), page.ToDate);

        // A reversed pick is read the right way round.
        page.FromDate = new DateTime(2026, 3, 10);
        page.ToDate = new DateTime(2026, 3, 5);
        // The ends are swapped before the range is applied, so the text runs from the earlier day.
        await page.ApplyCommand.ExecuteAsync(null);
        Assert.Equal("05.03.2026 – 10.03.2026", page.RangeText);

        // The filter bar binds by name at run time: its pickers and buttons reach the page.
        var window = new Window { Content = new CourierReportView { DataContext = page } };
        // Showing the window builds the view's visual tree, so the bound controls can be searched
        // for.
        window.Show();
        var bar = window.GetVisualDescendants().OfType<ReportFilterBar>().Single();
        Assert.Equal(page.FromDate, bar.GetVisualDescendants().OfType<CalendarDatePicker>().First().SelectedDate);
        var buttons = bar.GetVisualDescendants().OfType<Button>().ToList();
        // Assert.Same checks that the buttons, found by their captions, hold the page's own
        // command objects.
        Assert.Same(page.ApplyCommand, buttons.Single(b => b.Content is "Rapor Getir").Command);
        Assert.Same(page.LastMonthCommand, buttons.Single(b => b.Content is "Geçen Ay").Command);
        window.Close();
    }

    [AvaloniaFact]
    public async Task Earnings_show_deliveries_revenue_cost_profit_and_averages_and_print_them()
    {
        var (_, page) = await OpenAsync<EarningsReportViewModel>("report-earnings");

        // The figures agree with each other: 7.500,00 − 5.716,00 = 1.784,00 profit, and 235,6 km
        // over 76 deliveries is about 3,1 km per package.
        Assert.Equal("76", page.DeliveredText);
        Assert.Equal("7.500,00 ₺", page.RevenueText);
        Assert.Equal("5.716,00 ₺", page.ExpenseText);
        Assert.Equal("1.784,00 ₺", page.ProfitText);
        Assert.Equal("77,24 ₺", page.AverageText);
        Assert.Equal("235,6", page.KmText);
        Assert.Equal("Paket başı ortalama: 3,1 km", page.KmCaption);
        Assert.Equal("Ayşe Demir", page.Table.Rows[0].Name);

        var html = Printed(() => page.PrintCommand.Execute(null));
        // The profit appears in bold on the printed page.
        Assert.Contains("<b>1.784,00 ₺</b>", html);
        Assert.Equal(6 + 1, Count(html, "<tr>"));
        // Every row in Table.All, not only the rows on the current page, is printed with its name
        // as a cell.
        Assert.All(page.Table.All, r => Assert.Contains($"<td>{r.Name}</td>", html));
    }

    [AvaloniaFact]
    public async Task Store_report_groups_expand_filter_by_store_and_search_and_clear()
    {
        var (_, page) = await OpenAsync<RestaurantReportViewModel>("report-restaurants");

        // The groups come in this order, and the totals cover all three stores.
        Assert.Equal(["Lezzet Durağı", "Kebapçı Mahir", "Pizza Atölyesi"], page.Groups.Select(g => g.Name));
        Assert.Equal(("15", "898,00 km", "45,00 ₺", "7.500,00 ₺"), (page.DeliveredCount, page.TotalKm, page.TotalPayout, page.TotalCharged));
        page.Groups[1].ToggleCommand.Execute(null);
        Assert.True(page.Groups[1].IsExpanded);
        // Expanding a group exposes its lines, five for the second store.
        Assert.Equal(5, page.Groups[1].Lines.Count);

        page.SelectedStore = page.StoreOptions.Single(o => o.Name == "Kebapçı Mahir");
        // Picking one store narrows both the store count and the delivered count, and the caption
        // gives the shown and total store counts.
        Assert.Equal(("1", "5"), (page.StoreCount, page.DeliveredCount));
        Assert.Equal("1 / 3 mağaza gösteriliyor", page.FilterCaption);

        page.SelectedStore = page.StoreOptions[0];
        // A search typed in upper case with the dotted capital İ still matches two of the stores.
        page.Search = "NİLÜFER";
        Assert.Equal(["Lezzet Durağı", "Pizza Atölyesi"], page.Groups.Select(g => g.Name));

        // Clearing the search, with the first store option picked before it, brings back all three
        // groups and leaves no filter.
        page.ClearSearchCommand.Execute(null);
        Assert.Equal(3, page.Groups.Count);
        Assert.False(page.HasFilter);
    }

    [AvaloniaFact]
    public async Task Store_report_exports_all_stores_and_one_store_to_xlsx()
    {
        var (services, page) = await OpenAsync<RestaurantReportViewModel>("report-restaurants");

        await page.ExportCommand.ExecuteAsync(null);
        // The save toast's message is the path the save dialog produced.
        Assert.Equal(PickedFiles.SavedPath, services.Toasts.Items.Single(t => t.Title == "Rapor kaydedildi").Message);
        using (var all = new XLWorkbook(PickedFiles.SavedPath))
        {
            var sheet = all.Worksheet("Mağaza Raporu");
            // The last used row is 1 + 6 + 7 + 8 + 1 = 23, the grand total row read below.
            Assert.Equal(1 + 6 + 7 + 8 + 1, sheet.LastRowUsed()!.RowNumber());
            Assert.Equal("Mağaza", sheet.Cell(1, 1).GetString());
            Assert.Equal(page.Groups[0].Lines[0].Address, sheet.Cell(2, 3).GetString());
            Assert.Equal(["GENEL TOPLAM", "15 paket"], new[] { sheet.Cell(23, 1).GetString(), sheet.Cell(23, 2).GetString() });
            // The total row keeps km and payout as numbers, read with GetDouble.
            Assert.Equal((898d, 45d), (sheet.Cell(23, 4).GetDouble(), sheet.Cell(23, 5).GetDouble()));
        }

        await page.ExportStoreCommand.ExecuteAsync(page.Groups[1]);
        // The suggested file name starts with the store's name, lower-cased and joined by dashes.
        Assert.StartsWith("magaza-kebapçı-mahir-", PickedFiles.SuggestedName);
        using var one = new XLWorkbook(PickedFiles.SavedPath);
        var rows = one.Worksheet(1).RowsUsed().Select(r => r.Cell(1).GetString()).ToList();
        // 1 + 5 + 2 + 1 = 9 used rows. Every row except the first and last starts with the store's
        // name.
        Assert.Equal(1 + 5 + 2 + 1, rows.Count);
        Assert.All(rows.Skip(1).SkipLast(1), name => Assert.StartsWith("Kebapçı Mahir", name));
    }

    [AvaloniaFact]
    public async Task Store_report_print_holds_each_store_and_its_lines()
    {
        var (_, page) = await OpenAsync<RestaurantReportViewModel>("report-restaurants");

        var html = Printed(() => page.PrintCommand.Execute(null));

        Assert.All(page.Groups, g => Assert.Contains($"<h2>{g.Name} — {g.Address}</h2>", html));
        // The two counts are separate because the total tag carries a class: 3 + 15 plain rows,
        // and three total rows, one for each of the three groups.
        Assert.Equal((3 + 15, 3), (Count(html, "<tr>"), Count(html, "<tr class=\"total\">")));
        Assert.Contains($"<td>{page.Groups[2].Lines[5].Address}</td>", html);
    }

    [AvaloniaFact]
    public async Task Courier_report_groups_work_info_export_and_print()
    {
        var (services, page) = await OpenAsync<CourierReportViewModel>("report-couriers");

        Assert.Equal(("3", "12", "742,00 km", "35,40 ₺"), (page.CourierCount, page.DeliveredCount, page.TotalKm, page.TotalPayout));
        page.Groups[0].ToggleCommand.Execute(null);
        Assert.True(page.Groups[0].IsExpanded);

        // Work info opens a dialog for the first group; its note says 3 of the 6 logins in the
        // period are shown.
        var shown = page.Groups[0].WorkInfoCommand.ExecuteAsync(null);
        var info = Assert.IsType<WorkInfoDialogViewModel>(services.Dialogs.Current);
        Assert.Equal(("Emre Kaya", "6 kez"), (info.Subtitle, info.LoginCountText));
        Assert.True(Assert.Single(info.Shifts).IsOk);
        Assert.Equal("Son 3 giriş gösteriliyor (dönemde toplam 6).", info.LoginNote);
        info.PrimaryCommand!.Execute(null);
        await shown;

        await page.ExportCommand.ExecuteAsync(null);
        using (var book = new XLWorkbook(PickedFiles.SavedPath))
        {
            var sheet = book.Worksheet("Kurye Raporu");
            Assert.Equal(1 + 6 + 7 + 8 + 1, sheet.LastRowUsed()!.RowNumber());
            // The first courier's shift row and login row sit at rows 6 and 7 of the sheet.
            Assert.Equal(["Emre Kaya Vardiyası", "Emre Kaya Uygulama Girişleri"], new[] { sheet.Cell(6, 1).GetString(), sheet.Cell(7, 1).GetString() });
            // The grand total row, 23, holds the package count as text and the km as a number in
            // column 8.
            Assert.Equal(("12 paket", 742d), (sheet.Cell(23, 2).GetString(), sheet.Cell(23, 8).GetDouble()));
        }

        var html = Printed(() => page.PrintCommand.Execute(null));
        Assert.All(page.Groups, g => Assert.Contains($"<h2>{g.Name} — {g.SummaryText}</h2>", html));
        // 3 + 12 matches the courier and delivery counts asserted above.
        Assert.Equal(3 + 12, Count(html, "<tr>"));
    }

    [AvaloniaFact]
    public async Task Weather_report_lists_periods_and_a_period_couriers_in_its_dialog()
    {
        var (services, page) = await OpenAsync<WeatherReportViewModel>("report-weather");

        // Exactly one weather period is listed, and it is closed.
        var period = Assert.Single(page.Table.Rows);
        Assert.Equal((34, "510,00 ₺", "Kapalı"), (period.Count, period.SurchargeText, period.StatusText));

        var shown = period.DetailCommand.ExecuteAsync(null);
        var dialog = Assert.IsType<WeatherPeriodDialogViewModel>(services.Dialogs.Current);
        // Assert.Equal compares the first item whole against a new WeatherCourierItem.
        Assert.Equal(new WeatherCourierItem("Emre Kaya", 12, "180,00 ₺"), dialog.Items[0]);
        Assert.Equal(3, dialog.Items.Count);
        dialog.PrimaryCommand!.Execute(null);
        await shown;

        // The mode that is on is listed as an open period.
        await services.Api.ActivateBadWeatherAsync();
        await page.ActivateAsync();
        Assert.True(page.HasActive);
        Assert.Equal(("Aktif", "—"), (page.Table.Rows[0].StatusText, page.Table.Rows[0].EndText));
    }

    [AvaloniaFact]
    public async Task A_range_without_deliveries_shows_no_stores_couriers_or_earnings()
    {
        var (_, stores) = await OpenAsync<RestaurantReportViewModel>("report-restaurants");
        var (_, couriers) = await OpenAsync<CourierReportViewModel>("report-couriers");
        var (_, earnings) = await OpenAsync<EarningsReportViewModel>("report-earnings");

        // Each page gets a one-day range forty days back, which the test expects to hold no
        // deliveries.
        foreach (ReportBaseViewModel page in new ReportBaseViewModel[] { stores, couriers, earnings })
        {
            page.FromDate = page.ToDate = DateTime.Today.AddDays(-40);
            await page.ApplyCommand.ExecuteAsync(null);
        }

        Assert.Equal((true, true, "0"), (stores.IsEmpty, couriers.IsEmpty, earnings.DeliveredText));
        Assert.Empty(earnings.Table.All);
    }
}
