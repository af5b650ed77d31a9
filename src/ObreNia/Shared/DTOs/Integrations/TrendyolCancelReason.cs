/*
 * Holds the fixed list of Trendyol cancel reason codes with their display names. IsValid and
 * NameOf both scan this list by Id.
 */
namespace ObreNia.Shared.DTOs.Integrations;

/// <summary>Trendyol'da iptal nedeni olarak seçilebilen kodlar.</summary>
public sealed record TrendyolCancelReason(int Id, string Name)
{
    public static readonly IReadOnlyList<TrendyolCancelReason> All =
    [
        new TrendyolCancelReason(621, "Tedarik problemi"),
        new TrendyolCancelReason(622, "Mağaza kapalı"),
        new TrendyolCancelReason(623, "Mağaza siparişi hazırlayamıyor"),
        new TrendyolCancelReason(624, "Yüksek yoğunluk / Kurye yok"),
        new TrendyolCancelReason(626, "Alan dışı"),
        new TrendyolCancelReason(627, "Sipariş karışıklığı"),
    ];

    public static bool IsValid(int id) => All.Any(x => x.Id == id);

    /// <summary>
    /// An unknown id returns a fixed placeholder name instead of null, so callers always get text.
    /// </summary>
    public static string NameOf(int id) => All.FirstOrDefault(x => x.Id == id)?.Name ?? "Bilinmeyen neden";
}
