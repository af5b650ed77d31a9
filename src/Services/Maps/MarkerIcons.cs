using System;
using System.Collections.Generic;
using SkiaSharp;
using ObreNia.Desktop.ViewModels;

namespace ObreNia.Desktop.Services.Maps;

/// <summary>Kurye durumuna göre önbelleğe alınan harita imleci simgeleri: beyaz yuvarlak rozet içinde
/// durum renkli daire (yeşil müsait, kehribar meşgul, gri diğer) ve beyaz motosiklet
/// silueti. PNG base64 kaynağı olarak üretilir.</summary>
public static class MarkerIcons
{
    private const int Size = 96;

    /// <summary>
    /// The cache is a plain dictionary with no locking, so it assumes callers are on a single
    /// thread. Each state is rendered once.
    /// </summary>
    private static readonly Dictionary<CourierState, string> Sources = new();

    public static string For(CourierState state)
    {
        if (Sources.TryGetValue(state, out var source))
        {
            return source;
        }

        var color = state switch
        {
            CourierState.Idle => new SKColor(34, 197, 94),
            CourierState.Busy => new SKColor(245, 158, 11),
            _ => new SKColor(148, 163, 184),
        };

        // The cache key is the state itself, not the colour. Any state that is neither Idle
        // nor Busy gets its own entry with the grey icon.
        Sources[state] = source = "base64-content://" + Convert.ToBase64String(Render(color).ToArray());
        return source;
    }

    private static SKData Render(SKColor color)
    {
        using var bitmap = new SKBitmap(Size, Size, SKColorType.Rgba8888, SKAlphaType.Premul);
        using var canvas = new SKCanvas(bitmap);
        canvas.Clear(SKColors.Transparent);

        // For the 96 px canvas the centre is at 48. The white badge has radius 41 and the fill 35,
        // leaving a 6 px white ring; the shadow sits 3 px lower.
        var center = Size / 2f;
        using var shadow = new SKPaint { IsAntialias = true, Color = new SKColor(0, 0, 0, 60), MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 3f) };
        canvas.DrawCircle(center, center + 3f, 40f, shadow);

        using var white = new SKPaint { IsAntialias = true, Color = SKColors.White };
        canvas.DrawCircle(center, center, 41f, white);

        using var fill = new SKPaint { IsAntialias = true, Color = color };
        canvas.DrawCircle(center, center, 35f, fill);

        // Beyaz motosiklet silueti: tekerlekler, şasi, gidon ve ön gövde; renkli zemin üzerinde okunsun.
        using var mark = new SKPaint
        {
            IsAntialias = true,
            Color = SKColors.White,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 4.5f,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
        };
        // The two wheel circles centred at x 32 and 65 are the frame's endpoints, so the path
        // connects the wheel hubs.
        canvas.DrawCircle(32f, 60f, 6.5f, mark);
        canvas.DrawCircle(65f, 60f, 6.5f, mark);
        using (var frame = new SKPath())
        {
            frame.MoveTo(32f, 60f);
            frame.LineTo(44f, 60f);
            frame.LineTo(52f, 47f);
            frame.LineTo(60f, 47f);
            frame.LineTo(65f, 60f);
            canvas.DrawPath(frame, mark);
        }

        using (var head = new SKPath())
        {
            head.MoveTo(58f, 47f);
            head.LineTo(61f, 36f);
            head.LineTo(68f, 36f);
            canvas.DrawPath(head, mark);
        }

        using var fairing = new SKPaint { IsAntialias = true, Color = SKColors.White };
        canvas.DrawRoundRect(new SKRoundRect(new SKRect(25f, 37f, 43f, 52f), 3f), fairing);

        using var image = SKImage.FromBitmap(bitmap);
        // Encoding as PNG keeps the transparent background outside the badge.
        return image.Encode(SKEncodedImageFormat.Png, 100);
    }
}
