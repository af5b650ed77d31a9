using System.Globalization;

namespace ObreNia.Desktop.Services;

public static class Format
{
    /// <summary>
    /// A fixed tr-TR culture keeps the output independent of the machine's culture. N2 turns
    /// 1248.50 into "1.248,50".
    /// </summary>
    private static readonly CultureInfo Tr = CultureInfo.GetCultureInfo("tr-TR");

    public static string Money(decimal value) => value.ToString("N2", Tr) + " ₺";
    public static string Number(decimal value) => value.ToString("N0", Tr);
    public static string Decimal2(decimal value) => value.ToString("N2", Tr);
    public static string Km(decimal value) => value.ToString("N2", Tr) + " km";
    public static string Credit(decimal value) => value.ToString("N2", Tr) + " kontör";

    /// <summary>
    /// Converts to Istanbul time first, so the shown time doesn't depend on the machine's time
    /// zone.
    /// </summary>
    public static string DateTime(DateTimeOffset value) => Clock.ToIstanbul(value).ToString("dd.MM.yyyy HH:mm", Tr);
    /// <summary>Kısa damgalar için: yılı eklemez.</summary>
    public static string DateTimeShort(DateTimeOffset value) => Clock.ToIstanbul(value).ToString("dd.MM HH:mm", Tr);
    /// <summary>Yalnızca tarih (saat olmadan).</summary>
    public static string DateText(DateTimeOffset value) => Clock.ToIstanbul(value).ToString("dd.MM.yyyy", Tr);
    public static string Time(DateTimeOffset value) => Clock.ToIstanbul(value).ToString("HH:mm", Tr);
    public static string Date(DateOnly value) => value.ToString("dd.MM.yyyy", Tr);

    /// <summary>
    /// 10 haneli, başında "0" ya da "90" olan numaralar aynı kişiye ait olabiliyor; gösterimi hepsinde tek bir
    /// biçime toplar. Bu biçime uymayan girdi olduğu gibi döner (null ise boş metin).
    /// </summary>
    public static string Phone(string? value)
    {
        var digits = new string((value ?? "").Where(char.IsDigit).ToArray());
        // "+90 532 000 00 12" gives the 12 digits 905320000012, which become 05320000012. A bare
        // 10-digit 5320000012 also gets a leading 0.
        if (digits.StartsWith("90", StringComparison.Ordinal) && digits.Length == 12) digits = "0" + digits[2..];
        else if (digits.Length == 10) digits = "0" + digits;
        // Eleven digits become "0(532) 000 00 12". Any other count returns the original text.
        return digits.Length == 11 ? $"0({digits.Substring(1, 3)}) {digits.Substring(4, 3)} {digits.Substring(7, 2)} {digits[9..]}" : value ?? "";
    }

    /// <summary>Dakika → "45 dk", "2 sa" veya "1 sa 19 dk".</summary>
    public static string Duration(int minutes)
    {
        // Negative input also lands here, for example "-5 dk". Duration(79) gives "1 sa 19 dk".
        if (minutes < 60) return $"{minutes} dk";
        int h = minutes / 60, m = minutes % 60;
        return m == 0 ? $"{h} sa" : $"{h} sa {m} dk";
    }

    /// <summary>"az önce / 3 dk önce / 2 sa önce / 1 gün önce".</summary>
    public static string Age(DateTimeOffset value)
    {
        var delta = DateTimeOffset.UtcNow - value;
        // Future timestamps, such as from clock skew, show as "az önce". Later branches truncate,
        // so 119 minutes is "1 sa önce".
        if (delta < TimeSpan.Zero) delta = TimeSpan.Zero;
        if (delta.TotalSeconds < 60) return "az önce";
        if (delta.TotalMinutes < 60) return $"{(int)delta.TotalMinutes} dk önce";
        if (delta.TotalHours < 24) return $"{(int)delta.TotalHours} sa önce";
        return $"{(int)delta.TotalDays} gün önce";
    }
}
