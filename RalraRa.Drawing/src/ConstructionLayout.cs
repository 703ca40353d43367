/*
 * Maps construction geometry in millimetres to canvas pixels and back, for drawing and for hit
 * testing. Create reserves padding and dimension bands around the frame, then picks one uniform
 * scale that fits the outer frame into the remaining area and centres it there. The constructor
 * precomputes both dimension chains from the same geometry. The pixel and model conversions share
 * the scale, the offsets and the mirror flag, and HitTest converts a pixel to model space before
 * testing dividers, then lights and panes, then sashes.
 */
using RalraRa.Core.Constructions;
using RalraRa.Core.Geometry;
using SkiaSharp;

namespace RalraRa.Drawing;

/// <summary>
/// Coordinate mapping from construction millimetres (Y down) to pixels.
/// Mirrors the view horizontally in OUTSIDE mode (x → width − x).
/// </summary>
public sealed class ConstructionLayout
{
    public const float Padding           = 12f;
    public const float DimensionOffset   = 18f;
    public const float DimensionSpacing  = 28f;

    private ConstructionLayout(
        ConstructionGeometry geometry, DrawingOptions options,
        float scale, float offsetX, float offsetY)
    {
        Geometry     = geometry;
        Options      = options;
        PixelsPerMm  = scale;
        OffsetX      = offsetX;
        OffsetY      = offsetY;

        // Vertical walls sit at X positions, so they feed the horizontal chain, and horizontal
        // walls feed the vertical chain.
        HorizontalChain = Chain(geometry, SplitOrientation.Vertical);
        VerticalChain   = Chain(geometry, SplitOrientation.Horizontal);
    }

    public ConstructionGeometry Geometry { get; }
    public DrawingOptions Options { get; }
    public float PixelsPerMm { get; }
    public float OffsetX { get; }
    public float OffsetY { get; }

    public bool Mirrored => Options.View == DrawingView.Outside;
    public bool IsShaped => Geometry.Frame.OuterShape is not null;

    /// <summary>
    /// Dimension chains (mm, model space): frame edges plus the axis of every
    /// divider / mullion line that runs through the whole opening.
    /// </summary>
    public IReadOnlyList<decimal> HorizontalChain { get; }
    public IReadOnlyList<decimal> VerticalChain { get; }

    public decimal WidthMm => Geometry.Frame.Outer.Width;
    public decimal HeightMm => Geometry.Frame.Outer.Height;

    /// <summary>Outer frame rectangle in pixels.</summary>
    public SKRect FrameRect => ToPixels(Geometry.Frame.Outer);

    public static ConstructionLayout Create(
        ConstructionGeometry geometry, SKSize canvas, DrawingOptions options)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        ArgumentNullException.ThrowIfNull(options);

        float s = options.Scale;
        // (levels − 1) + 1 spacings equals levels spacings, so with Scale 1, Band(2) = 18 + 56 =
        // 74 px and Band(1) = 46 px.
        float Band(int levels) => options.ShowDimensions
            ? (DimensionOffset + DimensionSpacing * (levels - 1) + DimensionSpacing) * s
            : 0f;

        var outer    = geometry.Frame.Outer;
        bool shaped  = geometry.Frame.OuterShape is not null;
        // The top band holds the horizontal chain's levels and the left band the vertical chain's
        // levels. A shaped frame adds one more level on the left and a single band on the right,
        // while the bottom gets only padding.
        float top    = Padding * s + Band(LevelCount(geometry, SplitOrientation.Vertical));
        float left   = Padding * s + Band(LevelCount(geometry, SplitOrientation.Horizontal) + (shaped ? 1 : 0));
        float right  = Padding * s + (shaped ? Band(1) : 0f);

        // Clamping to 1 keeps the divisors and the scale positive when the canvas is smaller than
        // its margins or the frame has zero size.
        float usableW = Math.Max(1f, canvas.Width - left - right);
        float usableH = Math.Max(1f, canvas.Height - top - Padding * s);
        float frameW  = Math.Max(1f, (float)outer.Width);
        float frameH  = Math.Max(1f, (float)outer.Height);
        // For example, usable 800×400 px with a 1000×1000 mm frame gives scale 0.4. offsetX is
        // then left + (800 − 400) / 2 = left + 200, so the frame is centred along the slack axis.
        float scale   = Math.Min(usableW / frameW, usableH / frameH);
        float offsetX = left + (usableW - frameW * scale) / 2f;
        float offsetY = top + (usableH - frameH * scale) / 2f;

        return new ConstructionLayout(geometry, options, scale, offsetX, offsetY);
    }

    private static int LevelCount(ConstructionGeometry geometry, SplitOrientation orientation)
    {
        // A curtain wall, or any divider of this orientation, adds a chain level above the overall
        // dimension.
        bool hasDivider = geometry.CurtainWall is not null
            || geometry.AllDividers.Any(d => d.Split.Orientation == orientation);
        return hasDivider ? 2 : 1;
    }

    /// <summary>
    /// Sorted set of axis positions (mm) of divider/mullion lines crossing the
    /// whole opening, including the two frame edges (curtain walls list their
    /// members only). <c>Vertical</c> walls are sampled along X (horizontal
    /// chain), <c>Horizontal</c> walls along Y.
    /// </summary>
    public static List<decimal> Chain(ConstructionGeometry geometry, SplitOrientation orientation)
    {
        ArgumentNullException.ThrowIfNull(geometry);

        var outer    = geometry.Frame.Outer;
        bool vertical = orientation == SplitOrientation.Vertical;

        // Curtain wall chains use only the member centre lines, with no frame edges appended.
        if (geometry.CurtainWall is { } curtain)
        {
            return curtain.Members
                .Where(m => m.Orientation == orientation)
                .Select(m => vertical ? m.Face.X + m.Face.Width / 2 : m.Face.Y + m.Face.Height / 2)
                .Distinct()
                .Order()
                .ToList();
        }

        // Distinct drops a divider axis that coincides with 0 or with the outer extent.
        return geometry.AllDividers
            .Where(d => d.Split.Orientation == orientation)
            .Select(d => d.AxisMm)
            .Append(decimal.Zero)
            .Append(vertical ? outer.Width : outer.Height)
            .Distinct()
            .Order()
            .ToList();
    }

    public SKPoint ToPixels(decimal x, decimal y)
    {
        // In Outside view x = 100 in a 1000 mm frame is drawn at 900 mm.
        decimal mx = Mirrored ? WidthMm - x : x;
        return new SKPoint(OffsetX + (float)mx * PixelsPerMm, OffsetY + (float)y * PixelsPerMm);
    }

    public SKPoint[] ToPixels(PolygonMm polygon)
    {
        ArgumentNullException.ThrowIfNull(polygon);
        return polygon.Points.Select(p => ToPixels(p.X, p.Y)).ToArray();
    }

    public SKRect ToPixels(RectMm r)
    {
        // Mirroring swaps which corner is leftmost, so min/max keeps the rectangle normalised.
        var a = ToPixels(r.X, r.Y);
        var b = ToPixels(r.Right, r.Bottom);
        return new SKRect(
            Math.Min(a.X, b.X), Math.Min(a.Y, b.Y),
            Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
    }

    public (decimal xMm, decimal yMm) ToModel(SKPoint p)
    {
        // This inverts the ToPixels arithmetic, with mirroring applied after unscaling.
        decimal mx = (decimal)((p.X - OffsetX) / PixelsPerMm);
        decimal my = (decimal)((p.Y - OffsetY) / PixelsPerMm);
        return (Mirrored ? WidthMm - mx : mx, my);
    }

    /// <summary>
    /// Interactive hit testing: divider walls first (with a small grip
    /// tolerance), then glazing fields and panes, then sashes.
    /// </summary>
    public Guid? HitTest(SKPoint pixel)
    {
        var (x, y) = ToModel(pixel);
        // The grip is 3 px times the drawing scale, converted to mm. For example, Scale 1 at 0.5
        // px/mm gives 6 mm.
        decimal grip = (decimal)(3f * Options.Scale / PixelsPerMm);

        // Later dividers are tested first. The inflated face must also lie inside the divider's
        // region, so the grip cannot reach beyond the area that divider splits.
        foreach (var divider in Geometry.AllDividers.Reverse())
            if (divider.Face.Inflate(grip).Contains(x, y) && divider.Region.Contains(x, y))
                return divider.Split.Id;

        foreach (var field in Geometry.Fields)
        {
            // In a divided field, a pane hit wins over the field's own light.
            if (field.IsDivided)
            {
                var pane = field.Panes.FirstOrDefault(p => p.Light.Contains(x, y));
                if (pane is not null) return pane.Field.Id;
            }

            // A light shape, when present, replaces the rectangular light for testing.
            if ((field.LightShape?.Contains(x, y) == true)
                || ((field.LightShape is null) && field.Light.Contains(x, y)))
                return field.Field.Id;
        }

        // Sashes are tested only after no light or pane in any field matched.
        foreach (var field in Geometry.Fields)
            if (field.Sash is { } sash && (sash.OuterShape?.Contains(x, y) == true
                || (sash.OuterShape is null && sash.Outer.Contains(x, y))))
                return field.Field.Id;

        // Null means the pixel hit no divider, light, pane or sash.
        return null;
    }
}
