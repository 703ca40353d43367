// Stands in for SkiaSharp.Views.Desktop.SKPaintSurfaceEventArgs of the SkiaSharp.Views.WPF package
// (not served here): the surface to paint on and its pixel size, as RalraRa.App's views read them.
namespace SkiaSharp.Views.Desktop;

public class SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info) : EventArgs
{
    public SKSurface Surface { get; } = surface;
    public SKImageInfo Info { get; } = info;
}
