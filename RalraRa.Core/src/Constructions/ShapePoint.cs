namespace RalraRa.Core.Constructions;

/// <summary>Shape control point: height above the sill (HeightMm) at a horizontal position (XMm).</summary>
public sealed class ShapePoint
{
    /// <summary>
    /// Parameterless constructor leaves the point at x 0, height 0.
    /// </summary>
    public ShapePoint() { }

    /// <summary>
    /// Nothing here is validated; ConstructionShape.Validate checks the points against the part
    /// size.
    /// </summary>
    public ShapePoint(decimal xMm, decimal heightMm)
    {
        XMm = xMm;
        HeightMm = heightMm;
    }

    public decimal XMm { get; set; }

    public decimal HeightMm { get; set; }
}
