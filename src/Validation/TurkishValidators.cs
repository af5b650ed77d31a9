using System;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text.RegularExpressions;

namespace ObreNia.Desktop.Validation;

/// <summary>
/// Turkish identity rules every client checks the same way.  A 10-digit tax
/// number is not a TCKN.
/// </summary>
public static partial class TurkishValidators
{
    /// <summary>
    /// The office fee is a single money: six integer and two decimal digits.
    /// It is the one shared shape, because every screen must accept the same
    /// fee and fail in the same place.
    /// </summary>
    public const decimal MaxFee = 999999.99m;

    private static readonly CultureInfo Turkish = CultureInfo.GetCultureInfo("tr-TR");

    public static bool IsMasked(string? value) => !string.IsNullOrEmpty(value) && value.Contains('*');

    /// <summary>
    /// A canonical key for comparing "same person" questions.
    /// </summary>
    public static string FoldKey(string? value)
    {
        // Capital I, dotted İ and dotless ı all become plain i before lowering, so "IŞIK", "ışık"
        // and "isik" give the same key.
        static string Fold(string value) =>
            value
                .Replace('İ', 'i').Replace('I', 'i').Replace('ı', 'i')
                .ToLowerInvariant()
                .Replace('ş', 's').Replace('ğ', 'g').Replace('ü', 'u').Replace('ö', 'o').Replace('ç', 'c');

        var original = (value ?? "").Trim();
        var folded = Fold(original);
        // Spaces, dashes and punctuation are dropped, so "Ali-Veli" and "ali veli" match.
        return new string(folded.Where(char.IsLetterOrDigit).ToArray());
    }

    public static string DigitsOnly(string? value) => new((value ?? "").Where(char.IsDigit).ToArray());

    /// <summary>
    /// T.C. Kimlik No: eleven digits, not starting at zero, the two check
    /// digits both determined by the first nine.
    /// </summary>
    public static bool IsValidTckn(string? value)
    {
        if (value is null || !ElevenDigits().IsMatch(value) || value[0] == '0')
            return false;

        var digits = value.Select(c => c - '0').ToArray();

        var oddSum = digits[0] + digits[2] + digits[4] + digits[6] + digits[8];
        var evenSum = digits[1] + digits[3] + digits[5] + digits[7];

        // The added 10 keeps the result from going negative when evenSum is larger. For
        // 1,0,0,0,0,0,0,0,0 oddSum is 1, evenSum is 0 and the check is 7.
        var check10 = ((oddSum * 7 - evenSum) % 10 + 10) % 10;
        // The second check digit is taken over the first ten digits, so it includes the first
        // check digit.
        var check11 = digits.Take(10).Sum() % 10;

        return digits[9] == check10 && digits[10] == check11;
    }

    /// <summary>
    /// Vergi Kimlik No: ten digits, the last one the published check digit
    /// of the first nine.
    /// </summary>
    public static bool IsValidVkn(string? value)
    {
        if (value is null || !TenDigits().IsMatch(value))
            return false;

        int[] digits = value.Select(c => c - '0').ToArray();

        var sum = 0;
        for (var i = 0; i < 9; i++)
        {
            // Each digit is shifted by its distance from the end before the power-of-two
            // weighting.
            var t = (digits[i] + (9 - i)) % 10;
            var n = (int)(t * System.Math.Pow(2, 9 - i) % 9);
            // A nonzero term whose power result is zero counts as nine,
            // while a zero term stays zero.
            if (t != 0 && n == 0)
                n = 9;
            sum += n;
        }

        // The check digit takes the sum up to the next multiple of ten: a sum of 43 gives 7, and a
        // sum of 40 gives 0.
        return (10 - sum % 10) % 10 == digits[9];
    }

    public static string NormalizeIban(string? value) =>
        new string((value ?? "").Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();

    /// <summary>
    /// Turkish IBAN by shape and the ISO 13616 mod-97 check only.  Deliberately
    /// not the per-bank length table: a closed branch or a table update would
    /// otherwise start rejecting real accounts.
    /// </summary>
    public static bool IsValidTurkishIban(string? value)
    {
        var normalized = NormalizeIban(value);
        if (!TurkishIbanShape().IsMatch(normalized))
            return false;

        // Per ISO 13616, the country code and check digits move to the end, and each letter
        // becomes two digits (A=10 … Z=35) before the mod-97 test.
        var rearranged = normalized[4..] + normalized[..4];
        var converted = string.Concat(rearranged.Select(c =>
            char.IsLetter(c) ? (c - 'A' + 10).ToString(CultureInfo.InvariantCulture) : c.ToString()));
        // The 26-character number is far too large for a long, so BigInteger is used.
        return BigInteger.Parse(converted, CultureInfo.InvariantCulture) % 97 == 1;
    }

    /// <summary>
    /// Phone numbers accept anything a customer can say and are stored as
    /// +905XXXXXXXXX.  Returns null when it is not a Turkish mobile number.
    /// </summary>
    public static string? NormalizePhone(string? value)
    {
        var digits = DigitsOnly(value);
        // "905321234567", "05321234567" and "5321234567" all reduce to the same ten digits.
        if (digits.StartsWith("90", StringComparison.Ordinal) && digits.Length == 12)
            digits = digits[2..];
        else if (digits.StartsWith('0') && digits.Length == 11)
            digits = digits[1..];

        // Turkish mobile numbers begin with 5 after the country code; landlines are rejected.
        if (digits.Length != 10 || digits[0] != '5')
            return null;

        return "+90" + digits;
    }

    /// <summary>
    /// Turkish and invariant cultures both accepted.  At most two decimal
    /// places, because a fee of 100.005 means staff and customer see
    /// different amounts.
    /// </summary>
    public static bool TryParseMoney(string? text, out decimal amount)
    {
        amount = 0;
        var trimmed = (text ?? "").Trim();
        if (trimmed.Length == 0)
            return false;

        // A dot with no comma is read as an invariant decimal point first, so "12.50" is 12.50 and
        // not 1250 under Turkish grouping. Anything else is tried as Turkish first, where
        // "1.250,50" is 1250.50.
        var parsed =
            trimmed.Contains('.') && !trimmed.Contains(',')
                ? decimal.TryParse(trimmed, NumberStyles.Number, CultureInfo.InvariantCulture, out amount)
                  || decimal.TryParse(trimmed, NumberStyles.Number, Turkish, out amount)
                : decimal.TryParse(trimmed, NumberStyles.Number, Turkish, out amount)
                  || decimal.TryParse(trimmed, NumberStyles.Number, CultureInfo.InvariantCulture, out amount);

        // A value equal to its own rounding has at most two decimals, so "100,005" fails.
        if (parsed && decimal.Round(amount, 2, MidpointRounding.AwayFromZero) == amount)
            return true;

        // A failed parse always leaves amount at zero, even after a partial success.
        amount = 0;
        return false;
    }

    [GeneratedRegex(@"^\d{11}$")]
    private static partial Regex ElevenDigits();

    [GeneratedRegex(@"^\d{10}$")]
    private static partial Regex TenDigits();

    [GeneratedRegex(@"^TR\d{24}$")]
    private static partial Regex TurkishIbanShape();
}
