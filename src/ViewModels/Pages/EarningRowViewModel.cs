/*
 * Turns one courier report record into display values for an earnings table. The total is gross
 * earning plus accrued salary, a note shows any pending count, and the averages use only priced
 * packages.
 */
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using System.Globalization;

namespace ObreNia.Desktop.ViewModels.Pages;

/// <summary>Kurye hakediş raporundan bir satır.</summary>
public sealed class EarningRowViewModel
{
    public EarningRowViewModel(CourierReportDto row) => Row = row;

    public CourierReportDto Row { get; }

    public string Name => Row.CourierName;

    /// <summary>Teslim sayısı.</summary>
    public int Delivered => Row.DeliveredCount;

    public decimal Total => Row.GrossEarning + Row.SalaryAccrued;

    public string EarningText => Format.Money(Total)
                                 + (Row.PendingCount > 0 ? $" · {Row.PendingCount} hesaplanıyor" : "");

    /// <summary>
    /// Delivered packages minus those still pending; for example, 12 delivered with 2 pending gives
    /// 10, so a total of 1000 averages 100.00. A value of zero or less shows a dash, which avoids
    /// dividing by zero.
    /// </summary>
    private int Priced => Row.DeliveredCount - Row.PendingCount;

    /// <summary>Ücretlendirilen paket başına ortalama.</summary>
    public string AveragePerPackage => Priced <= 0 ? "—" : Format.Money(Math.Round(Total / Priced, 2, MidpointRounding.AwayFromZero));

    /// <summary>Ücretlendirilen paketlerin toplam KM'i.</summary>
    public string KmText => Row.BillableKilometers <= 0 ? "—" : Row.BillableKilometers.ToString("N1", CultureInfo.GetCultureInfo("tr-TR"));

    /// <summary>
    /// Shown with one decimal in tr-TR format, so 3.5 appears as "3,5"; zero or less shows a dash.
    /// </summary>
    public string AverageKm => Row.AverageBillableKilometers <= 0 ? "—" : Row.AverageBillableKilometers.ToString("N1", CultureInfo.GetCultureInfo("tr-TR"));
}
