using SkiaSharp;

namespace RalraRa.Drawing;

/// <summary>
/// The colours one drawing is made of. Detached from WindowsForms so the drawer
/// runs on any platform: RalraRa.Drawing has no UI dependency at all.
/// </summary>
public sealed record DrawingPalette(
    SKColor Background,
    SKColor Outline,
    SKColor Glass,
    SKColor Symbol,
    SKColor Dimension,
    SKColor Selection,
    SKColor Watermark)
{
    /// <summary>
    /// The last channel of Watermark is alpha, so the watermark is translucent over the drawing;
    /// every other colour is opaque.
    /// </summary>
    public static DrawingPalette Default { get; } = new(
        Background: SKColors.White,
        Outline: new SKColor(0x33, 0x33, 0x33),
        Glass: new SKColor(0xD6, 0xEC, 0xF8),
        Symbol: new SKColor(0x55, 0x55, 0x55),
        Dimension: new SKColor(0x20, 0x40, 0x70),
        Selection: new SKColor(0x1E, 0x88, 0xE5),
        Watermark: new SKColor(0xC0, 0x30, 0x30, 0x40));
}
