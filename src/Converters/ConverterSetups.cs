/*
 * Holds static conversion functions. Each class pairs a Convert, which maps one bound value to
 * text, a brush, a colour, an opacity, a font weight or a date, with a ConvertBack. Most Convert
 * methods test the input with a type or constant pattern, so null or a value of another type falls
 * to the false branch or a default instead of throwing. No class keeps state. ConvertBack throws
 * NotSupportedException except in the two date converters that parse or rebuild a date, so the
 * others serve one-way conversion only.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Net.Http.Json;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Controls.Shapes;

namespace ObreNia.Desktop.Converters;

/// <summary>
/// True gives a white brush; false, null or any non-bool value gives black. A new brush is created
/// on each call.
/// </summary>
public sealed class BoolToBorderBrushConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var isDark = value is true;
        return new SolidColorBrush(isDark ? Colors.White : Colors.Black);
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class BoolToDisplayStringConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        bool b = value is true;
        if (parameter is not string s)
            return b ? "True" : "False";
        // The parameter holds the true and false texts separated by '|': "Shown|Hidden" gives
        // "Shown" for true and "Hidden" for false. With no '|' the false text is empty, parts
        // beyond the second are ignored, and a missing or non-string parameter gives "True" or
        // "False".
        var parts = s.Split('|');
        return b ? parts[0] : parts.Length > 1 ? parts[1] : "";
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class BoolToEngineToggleTextConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null or any non-bool value counts as off and gives "Engine Off".
        return value is true ? "Engine On" : "Engine Off";
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class BoolToIndoorActionTextConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The text is the opposite of the current state: true gives "Indoor Off", while false,
        // null or another type gives "Indoor On".
        return value is true ? "Indoor Off" : "Indoor On";
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class BoolToOpacityConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // True keeps full opacity; false, null or any other value dims the element to 0.55.
        return value is true ? 1.0 : 0.55;
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class BoolToStringConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // True gives "Login Page"; every other value, null included, gives "Main Page".
        bool isLoginStage = value is true;
        return isLoginStage ? "Login Page" : "Main Page";
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class CardToColorConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The card type is lower-cased with the invariant culture before matching, so letter case
        // does not matter, and null or a non-string becomes "" and gets the default colour. The
        // result is a Color, not a brush. Two of the cases accept an alternative spelling.
        string type = value is string s ? s.ToLowerInvariant() : "";
        return type switch
        {
            "visa" => Avalonia.Media.Color.FromRgb(0x1A, 0x42, 0x95),
            "mastercard" => Avalonia.Media.Color.FromRgb(0xFF, 0x4A, 0x00),
            "amex" or "americanexpress" => Avalonia.Media.Color.FromRgb(0x00, 0x75, 0xC4),
            "discover" => Avalonia.Media.Color.FromRgb(0xFF, 0x9B, 0x00),
            "rupay" => Avalonia.Media.Color.FromRgb(0x11, 0x52, 0x96),
            "diners" or "dinersclub" => Avalonia.Media.Color.FromRgb(0x00, 0x57, 0x9B),
            _ => Avalonia.Media.Color.FromRgb(0x44, 0x4D, 0x59)
        };
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class CardToLabelConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only the lower-case names match here, with no case folding, so a name in another case,
        // null or a non-string gives "CARD".
        return value switch
        {
            "visa" => "VISA",
            "mastercard" => "MC",
            "amex" or "americanexpress" => "AMEX",
            "discover" => "DISC",
            "rupay" => "RUPAY",
            "diners" or "dinersclub" => "DINERS",
            _ => "CARD"
        };
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class CatalogProductNameConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Any value that is not a ProductCatalogItem, null included, shows "Unknown Product".
        return value is ObreNia.Desktop.Models.ProductCatalogItem product ? product.Name : "Unknown Product";
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class DateOnlyToDateTimeConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Convert goes from DateTime to DateOnly and drops the time of day; any other value gives
        // null.
        return value is DateTime dateTime ? DateOnly.FromDateTime(dateTime) : null;
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // ConvertBack turns a DateOnly into a DateTime at midnight (TimeOnly.MinValue) with Kind
        // Unspecified; any other value gives null.
        return value is DateOnly date ? date.ToDateTime(TimeOnly.MinValue) : null;
    }
}

public sealed class DateOnlyToDisplayConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Formats with the invariant culture, so the separators stay slashes whatever the current
        // culture; a non-DateOnly value gives an empty string.
        return value is DateOnly date
            ? date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)
            : string.Empty;
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null, a non-string, an empty string or whitespace-only text gives null without trying to
        // parse.
        if (value is not string text || string.IsNullOrWhiteSpace(text))
            return null;

        // The trimmed text must match one of the three formats exactly. These are day-first with
        // two-digit day and month, day-first with one or two digits, or year-month-day with
        // dashes. Anything else gives null.
        return DateOnly.TryParseExact(
            text.Trim(),
            new[] { "dd/MM/yyyy", "d/M/yyyy", "yyyy-MM-dd" },
            CultureInfo.InvariantCulture,
            DateTimeStyles.None,
            out var date)
            ? date
            : null;
    }
}

public sealed class DateOnlyToTodayHighlightBrushConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // DateTime.Now is local time, so "today" follows the machine's time zone. A date before
        // today gives white, while today, a future date or any value that is not a DateOnly gives
        // the #00d632 colour.
        var isPast = value is DateOnly date && date < DateOnly.FromDateTime(DateTime.Now);
        return new SolidColorBrush(isPast ? Colors.White : Color.Parse("#00d632"));
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class DateOnlyToTodayHighlightFontWeightConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Dates before today's local date are bold; today, future dates and non-DateOnly values
        // are normal, the same split the highlight brush converter uses.
        return value is DateOnly date && date < DateOnly.FromDateTime(DateTime.Now)
            ? Avalonia.Media.FontWeight.Bold
            : Avalonia.Media.FontWeight.Normal;
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class FilterCountConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var tabText = parameter as string ?? "";
        // The count enumerates the whole sequence on each call. A string is itself an IEnumerable,
        // so a string value counts its characters. For example, parameter "Open" with a list of
        // three items gives "Open (3 found)", and a null or non-enumerable value gives "Open (0
        // found)".
        var count = value is System.Collections.IEnumerable items ? items.Cast<object?>().Count() : 0;
        return $"{tabText} ({count} found)";
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class FloatMaskingConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only float values are formatted, to two decimals in the current culture, so 3.14159f
        // shows as "3.14". Doubles, decimals, null and every other value pass through unchanged.
        return value is float flt ? flt.ToString("F2") : value;
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class IndoorStatusColorConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // True gives an orange brush; false, null or any other value gives dark grey.
        return value is true ? new SolidColorBrush(Colors.Orange) : new SolidColorBrush(Colors.DarkGray);
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class IndoorStatusTextConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // True gives "INDOOR"; false, null or another type gives "OUTDOOR".
        return value is true ? "INDOOR" : "OUTDOOR";
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class MenuItemButtonsConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class MenuItemHyperlinkConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class MenuItemImageConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class MenuItemTextConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class MenuItemTogglesConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class MenuItemTooltipConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class NullToVisibilityConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is null ? "IsVisible=False" : "IsVisible=True";
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class NullToVisibilityInvertConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is null ? "IsVisible=True" : "IsVisible=False";
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class NullToVisibilityInvertConverter2
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is null ? "IsVisible=True" : "IsVisible=False";
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class NullToVisibilityInvertConverter3
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is null ? "IsVisible=True" : "IsVisible=False";
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class ObjectToVisibilityConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value != null ? "IsVisible=True" : "IsVisible=False";
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class StockStatusColorConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Returns colour values as strings: true gives "White", false gives "#c4243f", and null or
        // any non-bool gives "#2B2B2B", so an unknown stock state gets a third colour.
        return value switch
        {
            true => "White",
            false => "#c4243f",
            _ => "#2B2B2B"
        };
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class SttusToWorkColorConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // "LOW ASSETS" in any letter case gives the #40a33a brush; any other text, null or a
        // non-string gives #434141. StatusToWorkFontColorConverter tests the same text to pick the
        // matching foreground.
        return value is string text && text.Equals("LOW ASSETS", StringComparison.OrdinalIgnoreCase)
            ? new SolidColorBrush(Color.Parse("#40a33a"))
            : new SolidColorBrush(Color.Parse("#434141"));
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class StatusToWorkFontColorConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Same test as SttusToWorkColorConverter: "LOW ASSETS" gives the #0A0A0A text brush and
        // everything else white.
        return value is string text && text.Equals("LOW ASSETS", StringComparison.OrdinalIgnoreCase)
           ? new SolidColorBrush(Color.Parse("#0A0A0A"))
           : new SolidColorBrush(Color.Parse("#ffffff"));
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class TransponderStatusColorConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only the exact, case-sensitive text "Active", which TransponderStatusConverter produces
        // for true, gives "White". "No response", "Not Charged" and anything else give "#c4243f".
        return value switch
        {
            "Active" => "White",
            _ => "#c4243f"
        };
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class TransponderStatusConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A bool maps to "Active" or "No response"; null or any non-bool gives "Not Charged".
        return value is bool b ? (b ? "Active" : "No response") : "Not Charged";
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public sealed class UnixTimeStampToDateTimeConverter
{
    public static object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only a double is accepted; an int or long timestamp, or null, gives "Invalid Date".
        if (value is double unixTimestamp)
        {
            // The cast truncates toward zero, so 1.9 becomes second 1. DateTimeOffset.DateTime has
            // Kind Unspecified, and ToLocalTime treats an Unspecified value as UTC, which matches
            // the zero offset FromUnixTimeSeconds produces.
            DateTime dateTime = DateTimeOffset.FromUnixTimeSeconds((long)unixTimestamp).DateTime.ToLocalTime();
            // Day.month.year with a 24-hour clock and seconds.
            return dateTime.ToString("dd.MM.yyyy HH:mm:ss");
        }

        return "Invalid Date";
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
