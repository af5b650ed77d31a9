using System.Text.RegularExpressions;

namespace ObreNia.Desktop.Services.Logging;

/// <summary>
/// Operator günlük dosyasına düşmeden ÖNCE mesajı temizler. Sunucu istemci telefon /
/// e-posta / token GÖNDERMEMELİ prensibini zaten 81 izinde uyguluyor; bu, o varsayıma
/// 2. katman savunma — bir sunucu değişimi / yeni taşıma bunu atlarsa burası yakalar.
/// Türkçe panoda normal ad, plaka, açıklama KALIR (hata teşhisine gerek); yalnız PII
/// ve gizli değer şekilleri bozulur.
/// </summary>
public static partial class LogSanitizer
{
    /// <summary>Tek girdinin temizlenmiş üst sınırı — tek bir girdi on binlerce karaktere
    /// çıkmasın diye: stack trace + validation dump en kötü durumda yüz KB'lık tek kayıt olur.
    /// 4000 = ~80 satırlık stack trace — teşhise yetecek, tek-girdi-tüketimine karşı
    /// sınır.</summary>
    public const int MaxMessageLength = 4000;

    // Türk GSM / hat — 05xx 10 hane, opsiyonel +90 / 0.
    [GeneratedRegex(@"(?<!\d)(\+?90)?[\s\-]?0?5\d{2}[\s\-]?\d{3}[\s\-]?\d{2}[\s\-]?\d{2}(?!\d)")]
    private static partial Regex Phone();

    // Genel 10–12 haneli numara (TC kimlik 11 dahil): kelime sınırlarıyla.
    // Yakalanan sayının ETRAFI harf/sayı OLMAMALI — plaka "34ABC12345"yi veya
    // "K123456789" gibi meşru tanımlayıcıyı bozmasın.
    [GeneratedRegex(@"\b\d{10,12}\b")]
    private static partial Regex LongNumber();

    [GeneratedRegex(@"[A-Za-z0-9._%+\-]+@[A-Za-z0-9.\-]+\.[A-Za-z]{2,}")]
    private static partial Regex Email();

    // `Bearer <jwt>`, `X-Internal-Api-Key: <anahtar>`, `api_key=...`, `password=...`
    // gibi şekiller. Anahtar=değer / Anahtar: değer / '=' ardından geleni sansür.
    [GeneratedRegex(@"(?i)(bearer\s+|x-internal-api-key[:=]\s*|api[-_ ]?key[:=]\s*|password[:=]\s*|parola[:=]\s*|token[:=]\s*|secret[:=]\s*)\S+")]
    private static partial Regex Secret();

    /// <summary>
    /// Order matters: secrets go first so a token holding an '@' or a long run of digits is masked
    /// as "[gizli]", and phones run before the long-number pass so a spaced "0532 123 45 67"
    /// becomes "[telefon]" rather than slipping through.
    /// </summary>
    public static string Clean(string? text)
    {
        // Null and empty both come back as an empty string, never null.
        if (string.IsNullOrEmpty(text)) return "";
        var s = Secret().Replace(text, "$1[gizli]");
        s = Email().Replace(s, "[e-posta]");
        s = Phone().Replace(s, "[telefon]");
        s = LongNumber().Replace(s, "[numara]");
        // Line breaks are folded into one line so each entry stays a single log line; "\r\n" is
        // handled before the lone characters, otherwise it would become two spaces.
        s = s.Replace("\r\n", " | ").Replace('\n', ' ').Replace('\r', ' ');
        // The cut is made after masking, so a cut can never leave half a secret showing; the
        // result may be MaxMessageLength + 1 characters with the ellipsis.
        return s.Length > MaxMessageLength ? s[..MaxMessageLength] + "…" : s;
    }
}
