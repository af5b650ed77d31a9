using System.Text.Json;
using System.Text.Json.Serialization;

namespace ObreNia.Desktop.Services;

/// <summary>
/// Giriş ekranındaki "beni hatırla" kutusu: girilen telefon numarasını yerel uygulama verisi altındaki
/// küçük bir JSON dosyasında tutar.
/// </summary>
public static class LoginPrefs
{
    public static string? LoadPhone()
    {
        try
        {
            var path = FilePath;
            if (!File.Exists(path)) return null;
            // Only digits are kept. Anything but exactly 11 digits, a missing file or unreadable
            // JSON gives null.
            var digits = new string((JsonSerializer.Deserialize<Prefs>(File.ReadAllText(path))?.Phone ?? "").Where(char.IsDigit).ToArray());
            return digits.Length == 11 ? digits : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>Boş kabul: "beni hatırla" kutusu kaldırılınca istenmeyen numara dosyada kalmasın diye.</summary>
    public static void SavePhone(string? phoneDigits)
    {
        try
        {
            // Clearing deletes the file instead of writing an empty phone.
            if (string.IsNullOrWhiteSpace(phoneDigits))
            {
                if (File.Exists(FilePath)) File.Delete(FilePath);
                return;
            }
            var path = FilePath;
            // The ObreNia\Masaustu folder may not exist yet on first save.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // Stored as given. Load accepts only 11 digits, so any other value is saved but never
            // returned.
            File.WriteAllText(path, JsonSerializer.Serialize(new Prefs(phoneDigits)));
        }
        catch
        {
            // Yazılamayan tercih dosyası girişi engellemesin: sessizce yoksay.
        }
    }

    private sealed record Prefs(string? Phone);

    /// <summary>Testlerde farklı bir yol verilebilsin diye ayarlanabilir.</summary>
    public static string FilePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ObreNia", "Masaustu", "login.json");
}
