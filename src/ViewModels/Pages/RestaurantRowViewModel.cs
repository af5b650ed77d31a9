/*
 * Wraps one company store record and exposes display text and state flags computed from it. Update
 * swaps the record but raises change notices only for the auto-dispatch, fee and own-courier
 * properties. The other derived properties are not re-announced by Update. A logo change
 * re-announces HasLogo and NoLogo.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;

namespace ObreNia.Desktop.ViewModels.Pages;

/// <summary>Mağaza satırı. Ad/adres/il/ilçe/telefon zaten <see cref="Restaurant"/>'tan okunur;
/// burada yalnız hesaplanan ya da değiştirilebilir alanlar var.</summary>
public sealed partial class RestaurantRowViewModel : ViewModelBase
{
    public RestaurantRowViewModel(CompanyRestaurantDto restaurant) => Restaurant = restaurant;

    public CompanyRestaurantDto Restaurant { get; private set; }
    public Guid Id => Restaurant.Id;
    public string Name => Restaurant.BusinessName;
    /// <summary>
    /// First character upper-cased invariantly; a blank name gives "?".
    /// </summary>
    public string Initial => string.IsNullOrWhiteSpace(Name) ? "?" : Name[..1].ToUpperInvariant();
    public string Neighborhood => Restaurant.Neighborhood ?? "";
    public string PhoneText => Format.Phone(Restaurant.ContactPhone);
    /// <summary>
    /// Blank parts are dropped, so City "İzmir" with no district gives "İzmir" with no separator.
    /// </summary>
    public string LocationText => string.Join(" / ", new[] { Restaurant.City, Restaurant.District }
        .Where(x => !string.IsNullOrWhiteSpace(x)));
    public bool IsActive => Restaurant.Status == 4;
    public string ToggleTip => IsActive ? "Pasife al" : "Aktifleştir";

    /// <summary>Yalnız onaylı (2) ve aktif (4) mağaza geçişlenebilir.</summary>
    public bool CanToggle => Restaurant.Status is 2 or 4;

    public bool OwnCourierAllowed => Restaurant.OwnCourierAllowed;
    public string OwnCourierText => OwnCourierAllowed ? "İzinli" : "Kapalı";
    public string OwnCourierTip => OwnCourierAllowed
        ? "Kendi kurye kullanımını kapat"
        : "Kendi kurye kullanımına izin ver";

    public string StatusText => TurkishLabels.ApplicationStatus(Restaurant.Status);
    public bool AutoDispatch => Restaurant.AutoDispatchEnabled;
    public string AutoText => AutoDispatch ? "Açık" : "Kapalı";
    /// <summary>
    /// A null company fee shows the district-default label instead of an amount.
    /// </summary>
    public string FeeText => Restaurant.CompanyFeeAmount is { } fee ? Format.Money(fee) : "İlçe varsayılanı";
    public string ToggleText => AutoDispatch ? "Sipariş Havuzunu Kapat" : "Sipariş Havuzunu Aç";

    /// <summary>
    /// Holds both the raw and the formatted phone, so text in either form can match.
    /// </summary>
    public string SearchText => $"{Name} {Restaurant.ContactPhone} {PhoneText} {LocationText} {Neighborhood}";

    // ── Logo ──
    [ObservableProperty] private IImage? _logo;
    partial void OnLogoChanged(IImage? value)
    {
        OnPropertyChanged(nameof(HasLogo));
        OnPropertyChanged(nameof(NoLogo));
    }
    public bool HasLogo => Logo != null;
    public bool NoLogo => Logo == null;

    public void Update(CompanyRestaurantDto restaurant)
    {
        Restaurant = restaurant;
        // Only these names are notified after the record is replaced.
        foreach (var prop in new[]
        {
            nameof(AutoDispatch), nameof(AutoText), nameof(ToggleText), nameof(FeeText),
            nameof(OwnCourierAllowed), nameof(OwnCourierText), nameof(OwnCourierTip),
        }) OnPropertyChanged(prop);
    }
}
