using System.Linq;
using Avalonia;
using Avalonia.Controls;

namespace ObreNia.Desktop.Behaviors;

/// <summary>
/// Telefon maski (attached property) — türkçe gsm: 0(5XX) XXX XX XX.
/// TextBox TextChanged anında metni 0(5XX) XXX XX XX olarak formatlar.
/// XAML: <c>behaviors:PhoneMask.IsEnabled="True"</c>
/// </summary>
public static class PhoneMask
{
    public static readonly AttachedProperty<bool> IsEnabledProperty =
        AvaloniaProperty.RegisterAttached<TextBox, bool>(
            "IsEnabled", typeof(PhoneMask));

    static PhoneMask()
    {
        IsEnabledProperty.Changed.AddClassHandler<TextBox>(OnIsEnabledChanged);
    }

    public static bool GetIsEnabled(TextBox textBox) => textBox.GetValue(IsEnabledProperty);
    public static void SetIsEnabled(TextBox textBox, bool value) => textBox.SetValue(IsEnabledProperty, value);

    private static void OnIsEnabledChanged(TextBox textBox, AvaloniaPropertyChangedEventArgs e)
    {
        // Detaching first keeps repeated enable toggles from stacking duplicate handlers.
        textBox.TextChanged -= OnTextChanged;

        if (e.NewValue is bool b && b)
        {
            // Sixteen is the length of a full "0(5XX) XXX XX XX" string, so a complete number
            // fills the box exactly.
            textBox.MaxLength = 16; // ör: "0(5XX) XXX XX XX" = 16 karakter
            textBox.TextChanged += OnTextChanged;
        }
    }

    private static void OnTextChanged(object? sender, TextChangedEventArgs e)
    {
        if (sender is not TextBox tb) return;

        var formatted = Format(tb.Text);
        // Assigning Text raises TextChanged again; this equality check stops the loop once the
        // text is already formatted.
        if (formatted == tb.Text) return;

        tb.Text = formatted;
        // The caret goes to the end because inserted separators shift positions; editing mid-text
        // jumps to the end.
        tb.CaretIndex = formatted.Length;
    }

    /// <summary>
    /// Metni 0(5XX) XXX XX XX formatına çevirir.
    /// Giriş: herhangi bir metin (sadece rakamlar kullanılır).
    /// Çıkış: 0(5XX) XXX XX XX  (ör: "05551234567" → "0(555) 123 45 67")
    /// </summary>
    public static string Format(string? input)
    {
        // Only digits count, so pasted spaces, dashes or a plus sign are dropped before
        // reformatting.
        var digits = new string((input ?? "").Where(char.IsDigit).ToArray());
        if (digits.Length == 0) return "";

        // Ülke kodu varsa temizle (90555...)
        if (digits.StartsWith("90", System.StringComparison.Ordinal) && digits.Length > 11)
            digits = digits[2..];

        // 0 ile başlamalı
        if (digits[0] != '0')
            digits = "0" + digits;

        // 11 hanelik limit
        if (digits.Length > 11)
            digits = digits[..11];

        // (5XX) XXX XX XX projektörü
        var len = digits.Length;
        // Each group is appended only once enough digits exist, e.g. "0555" gives "0(555" and
        // "05551" gives "0(555) 1".
        var s = digits[..System.Math.Min(1, len)];

        if (len > 1)
            s += "(" + digits[1..System.Math.Min(4, len)];
        if (len > 4)
            s += ") " + digits[4..System.Math.Min(7, len)];
        if (len > 7)
            s += " " + digits[7..System.Math.Min(9, len)];
        if (len > 9)
            s += " " + digits[9..];

        return s;
    }
}
