using SkiaSharp;
using RalraRa.Core.Cutting;

namespace RalraRa.Drawing;

/// <summary>
/// Exportiert einen einzelnen Stab eines <see cref="CutGroupResult"/> als SVG. Es
/// wird derselbe <see cref="CuttingBarRenderer"/> verwendet, damit Bildschirm,
/// Druck und Export dieselbe Zeichnung zeigen.
/// </summary>
public static class CuttingBarSvgExporter
{
    /// <summary>
    /// Exportiert den angegebenen Stab als SVG-String (UTF-8). <paramref name="widthPx"/>
    /// bestimmt die Breite des SVG; die Höhe ergibt sich aus
    /// <see cref="CuttingBarRenderer.Height"/>.
    /// </summary>
    public static string ExportBar(
        CutGroupResult group, int barNumber,
        CuttingDrawingOptions options, float widthPx)
    {
        ArgumentNullException.ThrowIfNull(group);
        ArgumentNullException.ThrowIfNull(options);
        // The width must be at least 100 px. Narrower widths are rejected with an exception.
        ArgumentOutOfRangeException.ThrowIfLessThan(widthPx, 100f);

        // The SVG is exactly one row high, because only the selected bar is rendered.
        float height = CuttingBarRenderer.Height(1, options);
        using var buffer = new MemoryStream();
        using (var stream = new SKManagedWStream(buffer))
        using (var canvas = SKSvgCanvas.Create(
            SKRect.Create(widthPx, height), stream))
        {
            // If no bar has this number, the SVG is only the white background.
            CuttingBarRenderer.Render(
                canvas, widthPx, group, options, onlyBar: barNumber);
        }
        return System.Text.Encoding.UTF8.GetString(buffer.ToArray());
    }
}
