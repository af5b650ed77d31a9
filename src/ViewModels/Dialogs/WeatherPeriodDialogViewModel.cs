/*
 * Read-only dialog listing, per courier, the deliveries in a period that were paid a bad-weather
 * surcharge. Courier DTOs are mapped once in the constructor into WeatherCourierItem rows, with
 * the surcharge already formatted as money, and the single button closes with true.
 */
using System.Collections.Generic;
using System.Linq;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.Services;

namespace ObreNia.Desktop.ViewModels.Dialogs;

public sealed record WeatherCourierItem(string Name, int Count, string Surcharge);

/// <summary>Kötü hava dönemi (mobil WeatherPeriodDialog karşılığı): dönemde kötü hava ilavesi ödenen teslimler kurye bazında.</summary>
public sealed class WeatherPeriodDialogViewModel : DialogViewModel
{
    public WeatherPeriodDialogViewModel(string startText, IReadOnlyList<BadWeatherCourierDto> couriers)
    {
        Title = "Kurye Bazlı İlave Ödemeler";
        Subtitle = startText + " dönemi — bu dönemde teslim edilen ve ilave ücret ödenen paketler kurye bazında listelenir.";
        PrimaryText = "Kapat";
        SecondaryText = null;
        PrimaryCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(() => Close(true));
        Items = couriers.Select(c => new WeatherCourierItem(c.CourierName, c.DeliveredCount, Format.Money(c.TotalSurcharge))).ToList();
    }

    public List<WeatherCourierItem> Items { get; }
    /// <summary>
    /// Fixed after construction, since Items is never reassigned.
    /// </summary>
    public bool IsEmpty => Items.Count == 0;
}
