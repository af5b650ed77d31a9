/*
 * Maps a string resource key to the Geometry found in the running application's resources for its
 * active theme variant, and returns null for anything else.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace ObreNia.Desktop.Converters;

public sealed class IconConverter : IValueConverter
{
    /// <summary>
    /// The converter holds no state, so bindings can share this one instance.
    /// </summary>
    public static readonly IconConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string key || Application.Current == null) return null;
        // Load geometry from app resources
        if (Application.Current.TryGetResource(key, Application.Current.ActualThemeVariant, out var res) &&
            res is Geometry geom)
        {
            return geom;
        }
        return null;
    }

    /// <summary>
    /// Conversion is one-way only, so converting back throws NotSupportedException.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
