/*
 * Renders a construction drawing into an in-memory SVG document and returns it as a UTF-8 string.
 * It hands the shared construction renderer a copy of the options with the selection cleared and
 * the scale raised for large outputs.
 */
using SkiaSharp;
using RalraRa.Core.Constructions;

namespace RalraRa.Drawing;

/// <summary>
/// Exportiert eine Konstruktion als SVG. Bei größeren Ausgaben werden Strichstärken
/// und Beschriftungen mit der Ausgabegröße skaliert.
/// </summary>
public static class ConstructionSvgExporter
{
    private const float ReferenceWidth = 900f;

    public static string ExportSvg(
        ConstructionGeometry geometry, DrawingOptions options,
        int widthPx, int heightPx)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        ArgumentNullException.ThrowIfNull(options);
        ArgumentOutOfRangeException.ThrowIfLessThan(widthPx, 50);
        ArgumentOutOfRangeException.ThrowIfLessThan(heightPx, 50);

        // Scale grows only when the shorter side exceeds 900 px: 1800×1200 gives 1200/900 ≈ 1.33,
        // while 600×600 keeps the factor at 1.
        var scaled = options with
        {
            SelectedNodeId = null,
            Scale = options.Scale * Math.Max(1f, Math.Min(widthPx, heightPx) / ReferenceWidth)
        };

        using var buffer = new MemoryStream();
        using (var stream = new SKManagedWStream(buffer))
        using (var canvas = SKSvgCanvas.Create(
            SKRect.Create(widthPx, heightPx), stream))
        {
            ConstructionRenderer.Render(
                canvas, new SKSize(widthPx, heightPx), geometry, scaled);
        }
        return System.Text.Encoding.UTF8.GetString(buffer.ToArray());
    }
}
