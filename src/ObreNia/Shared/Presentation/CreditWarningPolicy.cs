namespace ObreNia.Shared.Presentation;

/// <summary>Bayi kontör uyarı politikası (saf karar mantığı).</summary>
public static class CreditWarningPolicy
{
    /// <summary>Varsayılan uyarı eşikleri: 50, 25, 10 ve 0 (tükenmiş).</summary>
    public static readonly int[] PopupThresholds = { 50, 25, 10, 0 };

    /// <summary><paramref name="lowThreshold"/> varsayılan en üst eşiğe eşitse varsayılan eşikleri; aksi halde
    /// <paramref name="lowThreshold"/> ve ardından varsayılan eşiklerden (ilki hariç) ondan küçük olanları döndürür.</summary>
    public static IReadOnlyList<int> Thresholds(int lowThreshold) =>
        lowThreshold == PopupThresholds[0]
            ? PopupThresholds
            : new List<int> { lowThreshold }.Concat(PopupThresholds.Skip(1).Where(x => x < lowThreshold)).ToList();

    /// <summary>Kontör bittiyse (1'in altı) bitti metni, <paramref name="lowThreshold"/> veya altındaysa azalma metni,
    /// aksi halde <c>null</c> (banner kapalı).</summary>
    public static string? BannerText(decimal credit, int lowThreshold, int waitingCount)
    {
        // Below 1, not 0, so a fractional balance such as 0.5 already counts as exhausted.
        if (credit < 1)
            return $"Kontörünüz bitti. {waitingCount} sipariş kontör bekliyor.";
        // Uses <= to match ThresholdToAnnounce, so the banner and the popup switch on at the same
        // credit.
        if (credit <= lowThreshold)
            return $"Kontörünüz azalıyor: {credit:0} kontör kaldı. Sipariş akışınızın kesilmemesi için yükleme yapın.";
        return null;
    }

    /// <summary>Ulaşılmış en düşük eşiği döndürür; bu eşik veya daha düşüğü zaten gösterilmişse ya da hiçbir eşiğe
    /// ulaşılmamışsa <c>null</c>.</summary>
    public static int? ThresholdToAnnounce(decimal credit, int lowThreshold, IReadOnlySet<int> alreadyShown)
    {
        // Tracks the smallest threshold reached. Example: credit 20 with lowThreshold 50 reaches
        // 50 and 25, and 25 is chosen.
        int? lowest = null;
        // A custom lowThreshold replaces 50, and only defaults below it follow, so 0 stays in the
        // list whenever lowThreshold is positive.
        foreach (var t in Thresholds(lowThreshold))
        {
            // tükenmiş (0) = credit < 1; diğer eşiklerde credit <= t.
            if (t == 0 ? credit < 1 : credit <= t)
                lowest = lowest is { } current && current < t ? current : t;
        }

        // Suppressed when this level or a more severe one was already shown, so a rising balance
        // never re-announces a milder threshold.
        return lowest is { } l && !alreadyShown.Any(shown => shown <= l) ? l : null;
    }

    /// <summary>Duyurulan eşik ve ondan daha az uyarıcı (büyük) eşiklerin tamamı; bunlar gösterilmiş sayılmalıdır.</summary>
    public static IReadOnlyList<int> ThresholdsToMarkShown(int announced, int lowThreshold) =>
        Thresholds(lowThreshold).Where(t => t >= announced).ToList();
}
