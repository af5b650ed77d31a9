/*
 * One district row in the bad-weather dialog: it shows "district / province", the number of
 * regions, and the surcharge amount or range. The positive surcharges are collected once in the
 * constructor, so the row does not follow later changes to the regions.
 */
using ObreNia.Desktop.Models.Api;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>
/// Hava muhalefeti yönetme diyalogundaki ilave ücretli ilçe satırlarından
/// biri.
/// </summary>
public sealed class DistrictSurchargeRowViewModel : ViewModelBase
{
    public DistrictSurchargeRowViewModel(string province, string district,
        IReadOnlyList<BadWeatherRegionDto> regions)
    {
        Name = district + " / " + province;
        CountText = $"{regions.Count} bölge";
        // Zero or negative surcharges are left out, so regions without a surcharge do not affect
        // the range.
        _amounts = regions.Where(x => x.Surcharge > 0).Select(x => x.Surcharge).ToList();
    }

    public string Name { get; }
    public string CountText { get; }
    public bool HasSurcharge => _amounts.Count > 0;
    /// <summary>
    /// Amounts 20 and 35 give "Money(20) – Money(35)". Equal amounts give one value, and no
    /// positive amounts give "İlave ücret yok".
    /// </summary>
    public string SurchargeText => _amounts.Count == 0 ? "İlave ücret yok"
        : _amounts.Min() == _amounts.Max() ? Services.Format.Money(_amounts[0])
        : Services.Format.Money(_amounts.Min()) + " – " + Services.Format.Money(_amounts.Max());

    private readonly List<decimal> _amounts;
}
