/*
 * Renders a ConstructionGeometry to PNG bytes by running ConstructionRenderer on an off-screen
 * Skia surface, and suggests a pixel size matching the frame's aspect ratio. ExportPng copies the
 * caller's options with a scale derived from the image size, and SizeFor can supply the width and
 * height it needs.
 */
using SkiaSharp;
using RalraRa.Core.Constructions;

namespace RalraRa.Drawing;

/// <summary>Exports construction drawings as PNG images.</summary>
public static class ConstructionImageExporter
{
    private const float ReferenceWidth = 900f;

    public static byte[] ExportPng(
        ConstructionGeometry geometry,
        DrawingOptions options,
        int widthPx,
        int heightPx)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        ArgumentNullException.ThrowIfNull(options);
        // Both sides must be at least 50 pixels.
        ArgumentOutOfRangeException.ThrowIfLessThan(widthPx, 50);
        ArgumentOutOfRangeException.ThrowIfLessThan(heightPx, 50);
        using SKSurface surface = SKSurface.Create(new SKImageInfo(widthPx, heightPx, SKColorType.Rgba8888, SKAlphaType.Premul))
            ?? throw new InvalidOperationException("Could not create drawing surface.");
        // Export is a clean document: no on-screen node selection highlight.
        var exportOptions = options with
        {
            SelectedNodeId = null,
            Scale = Math.Max(1f, Math.Min(widthPx, heightPx) / ReferenceWidth)
        };
        // Scale grows with the shorter side relative to 900 px and never drops below 1: an 1800 by
        // 2400 px image renders at scale 2.
        ConstructionRenderer.Render(surface.Canvas, new SKSize(widthPx, heightPx), geometry, exportOptions);
        using SKImage image = surface.Snapshot();
        using SKData data = image.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }

    public static (int Width, int Height) SizeFor(ConstructionGeometry geometry, int longSidePx = 2000)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        // Sides are clamped to at least 1 mm so the ratio is always defined.
        double width = (double)Math.Max(1m, geometry.Frame.Outer.Width);
        double height = (double)Math.Max(1m, geometry.Frame.Outer.Height);
        double ratio = width / height;
        // The long side gets longSidePx and the short side is scaled by the ratio plus 150 px, at
        // least 200: a 1500 by 1200 frame gives 2000 by 1750.
        return ratio >= 1
            ? (longSidePx, Math.Max(200, (int)(longSidePx / ratio) + 150))
            : (Math.Max(200, (int)(longSidePx * ratio) + 150), longSidePx);
    }
}
