/*
 * Builds a read-only work-information dialog from one courier detail report. The constructor turns
 * each report field into display strings once, so nothing updates afterwards. Missing dates and
 * averages show a dash, logins are grouped by day with the newest first, and shifts become rows
 * with status flags. The only button closes the dialog with true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Dialogs;

public sealed record LoginDayItem(string Day, string Weekday, string Times);
public sealed record AverageItem(string Label, string Value);

public sealed class WorkInfoDialogViewModel : DialogViewModel
{
    public override double DialogWidth => 640;

    public string FirstLogin { get; }
    public string LastLogin { get; }
    public string LoginCountText { get; }

    public List<AverageItem> Averages { get; }

    public List<LoginDayItem> LoginDays { get; }
    public bool NoLogins { get; }
    public string LoginNote { get; }
    public bool HasLoginNote => !string.IsNullOrEmpty(LoginNote);

    public List<ShiftItem> Shifts { get; }
    public bool NoShifts { get; }

    public WorkInfoDialogViewModel(CourierDetailReportDto report)
    {
        Title = "Çalışma Bilgileri";
        Subtitle = report.CourierName;
        PrimaryText = "Kapat";
        SecondaryText = null;
        PrimaryCommand = new RelayCommand(() => Close(true));

        // A null timestamp shows as an en dash instead of a formatted date.
        FirstLogin = report.FirstLoginAtUtc is DateTimeOffset f
            ? Format.DateTime(f) : "–";
        LastLogin = report.LastLoginAtUtc is DateTimeOffset l
            ? Format.DateTime(l) : "–";
        LoginCountText = $"{report.LoginCount} kez";

        Averages =
        [
            new AverageItem("Kabul → Varış",  Avg(report.AverageAcceptToArrivalMinutes)),
            new AverageItem("Varış → Alma",   Avg(report.AverageArrivalToPickupMinutes)),
            new AverageItem("Alma → Teslim",  Avg(report.AveragePickupToDeliveryMinutes)),
            new AverageItem("Açılış → Teslim", Avg(report.AverageOpenToDeliveryMinutes))
        ];

        // Son girişleri gün gün grupla (en yeni gün üstte).
        var tr = CultureInfo.GetCultureInfo("tr-TR");
        // Each login goes through Clock.ToIstanbul before grouping, so days are split on the
        // converted date. Times within a day are sorted ascending and joined with two spaces, e.g.
        // "08:05  13:40".
        LoginDays = report.Logins
            .Select(Clock.ToIstanbul)
            .GroupBy(x => x.Date)
            .OrderByDescending(g => g.Key)
            .Select(g => new LoginDayItem(
                g.Key.Day.ToString(),
                g.Key.ToString("dd MMMM yyyy dddd", tr),
                string.Join("  ",
                    g.OrderBy(x => x).Select(x => x.ToString("HH:mm")))))
            .ToList();
        NoLogins = report.LoginCount == 0;
        // The list may hold fewer logins than the period total. With LoginCount 120 and 50 listed,
        // the note says 50 of 120 are shown. Otherwise the note is empty and HasLoginNote is
        // false.
        LoginNote = report.LoginCount > report.Logins.Count
            ? $"Son {report.Logins.Count} giriş gösteriliyor (dönemde toplam {report.LoginCount})."
            : "";

        Shifts = report.Shifts.Select(s =>
        {
            var date = Format.Date(s.WorkDate);
            // The escaped colon prints a literal colon rather than a culture time separator.
            var window = $"{s.StartTime:HH\\:mm}-{s.EndTime:HH\\:mm}";
            var checkIn = s.CheckedInAtUtc is DateTimeOffset c
                ? Format.DateTime(c) : "–";
            // Each flag is true only when the status text matches exactly.
            return new ShiftItem(date, window, s.Status, checkIn,
                s.Status == "Giriş yapıldı",
                s.Status == "Kaçırıldı");
        }).ToList();
        NoShifts = Shifts.Count == 0;
    }

    /// <summary>
    /// Formats minutes with one decimal in Turkish culture, so 12.34 becomes "12,3 dk". A null
    /// average shows a dash.
    /// </summary>
    private static string Avg(double? v) =>
        v is double a
            ? a.ToString("0.0", CultureInfo.GetCultureInfo("tr-TR")) + " dk"
            : "–";
}
