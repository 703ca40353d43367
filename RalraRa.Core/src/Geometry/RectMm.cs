namespace RalraRa.Core.Geometry;

/// <summary>An axis-aligned rectangle in millimetres, Y measured down from origin.</summary>
public readonly record struct RectMm(decimal X, decimal Y, decimal Width, decimal Height)
{
    /// <summary>
    /// Width is not checked for sign; a negative width puts Right left of X.
    /// </summary>
    public decimal Right => X + Width;

    public decimal Bottom => Y + Height;

    /// <summary>Builds a rectangle from its four edges.</summary>
    public static RectMm FromEdges(decimal left, decimal top, decimal right, decimal bottom)
        => new(left, top, right - left, bottom - top);

    /// <summary>Growing each edge outward; negative amounts shrink it instead.</summary>
    public RectMm Inflate(decimal left, decimal top, decimal right, decimal bottom)
        => FromEdges(X - left, Y - top, Right + right, Bottom + bottom);

    /// <summary>Growing (or, negative, shrinking) all four edges by the same amount.</summary>
    public RectMm Inflate(decimal all) => Inflate(all, all, all, all);

    /// <summary>Inclusive on every edge — a point exactly on a border counts as inside.</summary>
    public bool Contains(decimal x, decimal y)
        => x >= X && x <= Right && y >= Y && y <= Bottom;
}
