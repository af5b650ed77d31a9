/*
 * Combines the pricing rows of one district into a single display row. The constructor picks one
 * row as the representative Region, and that row supplies the province, district, rule, surcharge
 * and restaurant fee. The full Rows list drives the neighborhood scope and the open or closed
 * intake state. Every text and flag property is recomputed on each read.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;

namespace ObreNia.Desktop.ViewModels.Pages;

/// <summary>
/// Bir ilçeye ait TÜM kural satırlarını toplar: bölge veya mahalle kırılımı olabilir.
/// </summary>
public sealed partial class DistrictRowViewModel : ViewModelBase
{
    public DistrictRowViewModel(IReadOnlyList<RegionPricingDto> rows) 
    { 
        Rows = rows;
        // Rows must not be empty, or First throws. The row with the shortest neighborhood wins, so
        // a district-wide row with neighborhood "" is preferred over any neighborhood row. OrderBy
        // is stable, so ties keep their input order.
        Region = rows.OrderBy(x => x.Neighborhood.Length).First();
    }

    public IReadOnlyList<RegionPricingDto> Rows { get; }
    public RegionPricingDto Region { get; }
    public IReadOnlyList<string> Neighborhoods => Rows.Where(x => x.Neighborhood.Length > 0).Select(x => x.Neighborhood).ToList();

    /// <summary>
    /// A district-wide row has an empty neighborhood and is not counted here.
    /// </summary>
    public string ScopeText => Neighborhoods.Count > 0 ? $"{Neighborhoods.Count} mahalle" : "Tüm ilçe";

    public string ScopeHint
    {
        get
        {
            // The " Mahallesi" suffix is removed case-insensitively. The names are then sorted
            // with a Turkish, case-insensitive comparer so that letters such as ı and i order
            // correctly.
            var names = Neighborhoods.Select(x => x.Replace(" Mahallesi", "", StringComparison.OrdinalIgnoreCase))
                                     .OrderBy(x => x, StringComparer.Create(System.Globalization.CultureInfo.GetCultureInfo("tr-TR"), true))
                                     .ToList();
            // For example, six names give the first four joined by commas plus " +2". No names
            // give "", which makes HasScopeHint false.
            return names.Count > 0 ? string.Join(", ", names.Take(4)) + (names.Count > 4 ? $" +{names.Count - 4}" : "") : "";
        }
    }

    public bool HasScopeHint => ScopeHint.Length > 0;

    public string Province => Region.Province;

    public string District => Region.District;

    /// <summary>
    /// Intake counts as open if any single row is open. Only when every row is closed does the
    /// district show as closed.
    /// </summary>
    public bool IsOpen => Rows.Any(x => !x.OrderIntakeClosed);

    public bool IsClosed => !IsOpen;

    public string PoolText => IsOpen ? "Sipariş havuzu açık" : "Sipariş havuzu kapalı";

    public string IntakeActionText => IsOpen ? "Havuzu Kapat" : "Havuzu Aç";

    public bool HasRule => Region.HasRule;
    public bool NoRule => !HasRule;
    public string RuleText => HasRule ? TurkishLabels.RuleSummary(Region) : "Tanımlı değil";
    public string RuleHint => HasRule ? "" : "Kurye ücreti tanımlanana kadar bu ilçeden firma kuryelerine sipariş gitmez.";

    public bool HasRuleHint => !HasRule;

    public bool HasSurcharge => Region.BadWeatherSurcharge > 0;
    public string SurchargeText => HasSurcharge ? Format.Money(Region.BadWeatherSurcharge) : "—";

    // İşletmeden alınan restoran ücreti (paket başına).
    public bool HasRestaurantFee => Region.RestaurantFeeAmount > 0;
    public string RestaurantFeeText => HasRestaurantFee ? Format.Money(Region.RestaurantFeeAmount) + " / paket" : "—";
}
