/*
 * Turns a courier location record into display state for one list item. The constructor and each
 * later update go through Apply, which derives name, initials, state, texts and age from the
 * record by comparing its timestamp with the current UTC time. State becomes Offline once the
 * record is older than OfflineAfter, and otherwise Busy or Idle from the record's busy flag. Apply
 * raises change notifications by hand for the computed flags and vehicle text, since no observable
 * field backs them.
 */
using System;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using ObreNia.Desktop.Models;

namespace ObreNia.Desktop.ViewModels;

public sealed partial class CourierItemViewModel : ViewModelBase
{
    private static readonly CultureInfo Turkish = CultureInfo.GetCultureInfo("tr-TR");
    /// <summary>
    /// The comparison in Apply is strictly greater, so a record exactly five minutes old still
    /// counts as online.
    /// </summary>
    public static readonly TimeSpan OfflineAfter = TimeSpan.FromMinutes(5);

    public CourierItemViewModel(CourierLocation location)
    {
        CourierId = location.CourierId;
        Location = location;
        Apply(location);
    }

    public Guid CourierId { get; }

    [ObservableProperty] private CourierLocation _location;
    [ObservableProperty] private string _name = "";
    [ObservableProperty] private string _initials = "";
    [ObservableProperty] private string? _phone;
    [ObservableProperty] private CourierState _state;
    [ObservableProperty] private string _stateText = "";
    [ObservableProperty] private string _summary = "";
    [ObservableProperty] private string _lastSeenText = "";
    [ObservableProperty] private bool _isSelected;

    public bool IsBusy => State == CourierState.Busy;
    public bool IsOffline => State == CourierState.Offline;
    public bool IsIdle => State == CourierState.Idle;
    public string VehicleText => Location.VehicleType == 2 ? "Araba" : "Motosiklet";

    public void Apply(CourierLocation location)
    {
        Location = location;
        Name = location.CourierName;
        Phone = location.Phone;
        Initials = MakeInitials(location.CourierName);
        // Age is taken once per Apply, so State and LastSeenText stay fixed until Apply runs
        // again. A future timestamp gives a negative age, which never counts as offline.
        var age = DateTimeOffset.UtcNow - location.RecordedAtUtc;
        State = age > OfflineAfter
            ? CourierState.Offline
            : location.IsBusy ? CourierState.Busy : CourierState.Idle;
        StateText = State switch
        {
            CourierState.Busy => "Teslimatta",
            CourierState.Offline => "Çevrimdışı",
            _ => "Müsait"
        };
        Summary = State switch
        {
            CourierState.Busy => $"{StatusLabel(location.OrderStatus)} · {location.OrderNumber} · {location.RestaurantName}",
            CourierState.Offline => "Konum bilgisi güncel değil",
            _ => "Yeni sipariş bekliyor"
        };
        LastSeenText = FormatAge(age);
        // These getters read State and Location, so without these calls bound views would keep old
        // values.
        OnPropertyChanged(nameof(IsBusy));
        OnPropertyChanged(nameof(IsOffline));
        OnPropertyChanged(nameof(IsIdle));
        OnPropertyChanged(nameof(VehicleText));
    }

    private static string StatusLabel(int? status) => status switch
    {
        4 => "Atandı",
        8 => "Restoranda",
        5 => "Yolda",
        _ => "Aktif sipariş"
    };

    internal static string MakeInitials(string name)
    {
        // Empty entries are removed, so each part has at least one character for the slice. For
        // example, "  ali veli can " gives three parts, and the first and last yield "AC".
        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return parts.Length switch
        {
            0 => "?",
            1 => parts[0][..1].ToUpper(Turkish),
            _ => (parts[0][..1] + parts[^1][..1]).ToUpper(Turkish)
        };
    }

    private static string FormatAge(TimeSpan age)
    {
        // A negative age is clamped so it shows as zero seconds.
        if (age < TimeSpan.Zero) age = TimeSpan.Zero;
        // Each branch truncates to whole units. For example, 90 seconds shows as 1 minute and 25
        // hours as 1 day.
        if (age.TotalSeconds < 60) return $"{(int)age.TotalSeconds} sn önce";
        if (age.TotalMinutes < 60) return $"{(int)age.TotalMinutes} dk önce";
        if (age.TotalHours < 24) return $"{(int)age.TotalHours} sa önce";
        return $"{(int)age.TotalDays} gün önce";
    }
}
