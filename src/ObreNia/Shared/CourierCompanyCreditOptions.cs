/*
 * Lists the courier company's credit purchase options: fixed package sizes, inclusive bounds for
 * custom counts and tiered unit prices. ComputeTotalPrice checks a count against those bounds and
 * then multiplies it by the unit price from UnitPriceFor.
 */
namespace ObreNia.Shared;

/// <summary>Kurye firması kontör satın alma listesi ve fiyat kademeleri.</summary>
public static class CourierCompanyCreditOptions
{
    public const int MidTierMinCreditCount = 10_000;
    public const int TopTierMinCreditCount = 30_000;
    public const int MinCustomCreditCount = 1;
    public const int MaxCustomCreditCount = 100_000;

    public static readonly int[] AllowedCreditCounts =
    [
        1_000,
        2_000,
        3_000,
        5_000,
        10_000,
        30_000
    ];

    /// <summary>10.000'in altı 5 ₺, 10.000–29.999 4 ₺, 30.000 ve üzeri 3 ₺.</summary>
    public static decimal UnitPriceFor(int creditCount) =>
        creditCount >= TopTierMinCreditCount ? 3m
        : creditCount >= MidTierMinCreditCount ? 4m
        : 5m;

    public static decimal? ComputeTotalPrice(int creditCount)
    {
        // Counts outside the inclusive range 1 to 100,000 give null instead of a price.
        if (creditCount < MinCustomCreditCount || creditCount > MaxCustomCreditCount)
            return null;

        // For example, 12,000 credits falls in the middle tier, so the total is 12,000 × 4 =
        // 48,000.
        return creditCount * UnitPriceFor(creditCount);
    }

    /// <summary>Referans kodunun öneki.</summary>
    public const string ReferencePrefix = "KC-";

    /// <summary>Öneksiz referans kodunun uzunluğu.</summary>
    public const int ReferenceCodeLength = 8;
}
