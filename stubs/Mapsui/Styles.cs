// Stand-in for the Mapsui map library (styles), written for this project because the real
// Mapsui 5 package is not served here. Only the members the app calls; plain data holders.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;

namespace Mapsui.Styles
{
    public readonly struct Color
    {
        private Color(int a, int r, int g, int b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public int A { get; }
        public int R { get; }
        public int G { get; }
        public int B { get; }

        public static Color White => new(255, 255, 255, 255);
        public static Color Transparent => new(0, 255, 255, 255);

        public static Color FromArgb(int a, int r, int g, int b) => new(a, r, g, b);
    }

    public class Brush
    {
        public Brush(Color color) => Color = color;

        public Color Color { get; }
    }

    public enum PenStrokeCap
    {
        Butt,
        Round,
    }

    public class Pen
    {
        public Pen(Color color, double width = 1)
        {
            Color = color;
            Width = width;
        }

        public Color Color { get; }
        public double Width { get; }
        public PenStrokeCap PenStrokeCap { get; set; } = PenStrokeCap.Butt;
    }

    public class Font
    {
        public double Size { get; set; } = 10;
        public bool Bold { get; set; }
    }

    /// <summary>A shift in screen pixels (Y grows downward).</summary>
    public class Offset
    {
        public Offset(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }

    /// <summary>An image by source; the app uses inline PNGs ("base64-content://…").</summary>
    public class Image
    {
        internal const string Base64Prefix = "base64-content://";

        public string Source { get; set; } = "";

        /// <summary>The PNG bytes of an inline source, or null.</summary>
        internal byte[]? Data => Source.StartsWith(Base64Prefix, StringComparison.Ordinal)
            ? TryFromBase64(Source[Base64Prefix.Length..])
            : null;

        /// <summary>Width from the PNG header (the first 24 bytes: 32 base64 characters);
        /// 32 when the source is not an inline PNG.</summary>
        internal double PixelWidth
        {
            get
            {
                var start = Base64Prefix.Length;
                var header = Source.StartsWith(Base64Prefix, StringComparison.Ordinal) && Source.Length >= start + 32
                    ? TryFromBase64(Source.Substring(start, 32))
                    : null;
                return header is { Length: 24 } && header[12] == 'I' && header[13] == 'H' && header[14] == 'D' && header[15] == 'R'
                    ? BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(16, 4))
                    : StyleMetrics.SymbolSize;
            }
        }

        private static byte[]? TryFromBase64(string text)
        {
            try
            {
                return Convert.FromBase64String(text);
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }

    public interface IStyle
    {
    }

    public class VectorStyle : IStyle
    {
        public Pen? Line { get; set; } = new(Color.FromArgb(255, 0, 0, 0));
        public Brush? Fill { get; set; } = new(Color.White);
        public Pen? Outline { get; set; } = new(Color.FromArgb(255, 128, 128, 128));
    }

    public enum SymbolType
    {
        Ellipse,
        Rectangle,
    }

    /// <summary>A disc or square of 32 px × SymbolScale.</summary>
    public class SymbolStyle : VectorStyle
    {
        public SymbolType SymbolType { get; set; } = SymbolType.Ellipse;
        public double SymbolScale { get; set; } = 1;
    }

    /// <summary>An image drawn at its pixel size × SymbolScale.</summary>
    public class ImageStyle : IStyle
    {
        public Image? Image { get; set; }
        public double SymbolScale { get; set; } = 1;
    }

    /// <summary>The text of field <see cref="LabelColumn"/>, on <see cref="BackColor"/>.</summary>
    public class LabelStyle : IStyle
    {
        /// <summary>Labels are drawn centred on their feature (plus the offset).</summary>
        public enum HorizontalAlignmentEnum
        {
            Center,
        }

        public string? LabelColumn { get; set; }
        public Color ForeColor { get; set; } = Color.FromArgb(255, 0, 0, 0);
        public Brush? BackColor { get; set; } = new(Color.White);
        public Font Font { get; set; } = new();
        public Offset Offset { get; set; } = new(0, 0);
        public HorizontalAlignmentEnum HorizontalAlignment { get; set; } = HorizontalAlignmentEnum.Center;
    }

    internal static class StyleMetrics
    {
        /// <summary>A symbol's size in pixels at SymbolScale 1.</summary>
        internal const double SymbolSize = 32;

        /// <summary>Half the pixel size of the largest symbol or image among the styles.</summary>
        internal static double HitRadius(IEnumerable<IStyle> styles) => styles
            .Select(style => style switch
            {
                SymbolStyle symbol => (SymbolSize * symbol.SymbolScale / 2) + ((symbol.Outline?.Width ?? 0) / 2),
                ImageStyle { Image: { } image } imageStyle => image.PixelWidth * imageStyle.SymbolScale / 2,
                _ => 0,
            })
            .DefaultIfEmpty(0)
            .Max();
    }
}
