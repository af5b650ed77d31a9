/*
 * Estimates a display width for a piece of text by laying it out with Avalonia's FormattedText in
 * the default typeface at size 14 and adding a fixed 40.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Net.Http.Json;
using System.Collections.Concurrent;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Controls.Shapes;
using Avalonia.Data.Converters;
using ObreNia.Desktop.Converters;

namespace ObreNia.Desktop.Converters.Size;

/// <summary>
/// Convert here is an instance method while ConvertBack is static, unlike the converters whose
/// methods are all static.
/// </summary>
public sealed class StringToWidthConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is string text)
        {
            // Only the text, typeface and size affect the measured width; the brush does not. The
            // layout uses CultureInfo.CurrentCulture, not the culture argument.
            var formattedText = new FormattedText(
                text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                Typeface.Default,
                14,
                Brushes.Black
            );
            // Measured at the default text size of 14, plus 40. For example, text measured at 60
            // gives 100.
            // Non-string input gives the int 0.
            return formattedText.Width + 40;
        }
        return 0;
    }

    public static object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
