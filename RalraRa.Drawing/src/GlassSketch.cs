/*
 * Svg parses an outline into top-profile points, returns null when there are none or a dimension
 * is not positive, and otherwise renders through Render onto an SVG canvas over a memory buffer,
 * returning the text as UTF-8. Render fits the sheet to the pixel box, fills and strokes the
 * outline polygon, then captions the width, both side heights and every inner profile vertex.
 */
using System.Globalization;
using System.Text;
using SkiaSharp;
using RalraRa.Core.Constructions;

namespace RalraRa.Drawing;

/// <summary>The cutting sketch for a shaped sheet.</summary>
public static class GlassSketch
{
    /// <summary>
    /// The standalone sketch as SVG, or null where there is no shape to sketch.
    /// </summary>
    public static string? Svg(string outline, decimal widthMm, decimal heightMm,
        float widthPx = 220, float heightPx = 120)
    {
        var top = GlassOutline.Parse(outline);
        // Rejecting non-positive sizes here also keeps the scale division in Render away from zero
        // or negative values.
        if (top.Count == 0 || widthMm <= 0 || heightMm <= 0)
        {
            return null;
        }

        using var buffer = new MemoryStream();
        using var stream = new SKManagedWStream(buffer);
        // Disposing the canvas at the end of this block completes the SVG document, so the buffer
        // is read only after that.
        using (var canvas = SKSvgCanvas.Create(SKRect.Create(widthPx, heightPx), stream))
        {
            Render(canvas, top, widthMm, heightMm, widthPx, heightPx);
        }

        return Encoding.UTF8.GetString(buffer.ToArray());
    }

    /// <summary>
    /// Fitted to the paper, with dimensions at the very profile edge.
    /// </summary>
    public static void Render(SKCanvas canvas, IReadOnlyList<(decimal X, decimal Height)> top,
        decimal widthMm, decimal heightMm, float widthPx, float heightPx)
    {
        ArgumentNullException.ThrowIfNull(canvas);
        ArgumentNullException.ThrowIfNull(top);

        // Keeps a 68 px margin on each axis and uses the tighter fit. For example, 1000 × 500 mm
        // in 220 × 120 px gives min(0.152, 0.104) = 0.104, so w = 104, h = 52, left = 58 and
        // bottom = 82.
        var scale = Math.Min((widthPx - 68) / (float)widthMm, (heightPx - 68) / (float)heightMm);
        var w = (float)widthMm * scale;
        var h = (float)heightMm * scale;
        var left = (widthPx - w) / 2;
        var bottom = (heightPx + h) / 2 - 4;

        // Rounds to at most one decimal with a dot, so 1234.56 becomes "1234.6" and 1000 stays
        // "1000".
        static string Format(decimal value)
            => value.ToString("0.#", CultureInfo.InvariantCulture);

        var polygon = GlassOutline.Polygon(top, widthMm);
        using var path = new SKPathBuilder();
        // Millimetre heights grow upward, so they are subtracted from bottom to flip them into
        // screen space.
        path.AddPoly(
            polygon.Select(p => new SKPoint(left + (float)p.X * scale, bottom - (float)p.Y *
scale)).ToArray(), close: true);
        using var shape = path.Detach();

        using var fill = new SKPaint
        {
            Color = new SKColor(0xE3, 0xEE, 0xF8),
            Style = SKPaintStyle.Fill,
            IsAntialias = true,
        };
        using var stroke = new SKPaint
        {
            Color = new SKColor(0x1F, 0x5F, 0xBF),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1.2f,
            IsAntialias = true,
        };
        using var text = new SKPaint { Color = SKColors.Black, IsAntialias = true };
        using var font = new SKFont(SKTypeface.Default, 9);
        canvas.DrawPath(shape, fill);
        canvas.DrawPath(shape, stroke);

        canvas.DrawText(Format(widthMm), left + w / 2, bottom + 12, SKTextAlign.Center, font, text);
        var (leftDrop, rightDrop) = GlassOutline.SideHeights(top);
        // A side label sits beside its edge at half that side's height, and only when that height
        // is positive.
        if (leftDrop > 0)
        {
            canvas.DrawText(
                Format(leftDrop), left - 3, bottom - (float)leftDrop * scale / 2 + 3,
                SKTextAlign.Right, font, text);
        }

        if (rightDrop > 0)
        {
            canvas.DrawText(
                Format(rightDrop), left + w + 3, bottom - (float)rightDrop * scale / 2 + 3,
                SKTextAlign.Left, font, text);
        }

        // Every inner vertex is captioned with its position and height.
        SKPoint VertexPoint(decimal x, decimal height) => new(left + (float)x * scale, bottom - (float)height * scale);
        // Points at x = 0 or x = width are left out because they lie on the side edges, which
        // already carry the height captions.
        var markers = top.Where(p => p.X > 0 && p.X < widthMm);
        foreach (var (x, height) in markers)
        {
            var vertex = VertexPoint(x, height);
            canvas.DrawText($"{Format(x)} / {Format(height)}", vertex.X, vertex.Y - 4, SKTextAlign.Center, font, text);
        }
    }
}
