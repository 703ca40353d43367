using RalraRa.Core.Geometry;

namespace RalraRa.Core.Constructions;

/// <summary>A point on the construction's medial-plane drawing, in millimetres.</summary>
public readonly record struct PointMm(decimal X, decimal Y);

/// <summary>
/// A simple (non-self-intersecting) polygon in mm — the core's only shape primitive. Rectangles,
/// triangular, beveled, trapezoidal and pentagonal shapes are all PolygonMm, so the angle analysis,
/// the fill geometry, transforms and the render share one code path.
/// </summary>
public sealed class PolygonMm
{
    public PolygonMm(IReadOnlyList<PointMm> points)
    {
        ArgumentNullException.ThrowIfNull(points);
        Points = points;
    }

    public IReadOnlyList<PointMm> Points { get; }

    public int Count => Points.Count;

    /// <summary>Wrap-around vertex access (negative and overflowing indexes step around the polygon).</summary>
    public PointMm this[int index] => Points[((index % Count) + Count) % Count];

    /// <summary>The four corners of a rectangle as a polygon — starts at (X, Bottom), then (X, Y), (Right, Y), (Right, Bottom).</summary>
    public static PolygonMm FromRect(RectMm rect)
        => new([new PointMm(rect.X, rect.Bottom), new PointMm(rect.X, rect.Y), new PointMm(rect.Right, rect.Y), new PointMm(rect.Right, rect.Bottom)]);

    /// <summary>Bounding rectangle.</summary>
    public RectMm Bounds => Count == 0 ? default
        : RectMm.FromEdges(Points.Min(p => p.X), Points.Min(p => p.Y), Points.Max(p => p.X), Points.Max(p => p.Y));

    /// <summary>Area in mm² (shoelace formula, absolute value).</summary>
    public decimal AreaMm2
    {
        get
        {
            decimal sum = 0;
            for (var i = 0; i < Count; i++)
            {
                var (x1, y1) = this[i];
                var (x2, y2) = this[i + 1];
                // Shoelace term for the edge from i to i+1. The last vertex wraps to vertex 0, so
                // the polygon closes without repeating its first point.
                sum += x1 * y2 - x2 * y1;
            }
            // The absolute value makes the area independent of winding. For the rectangle
            // (0,0),(0,10),(20,10),(20,0) the sum is -400, so the area is 200.
            return Math.Abs(sum) / 2;
        }
    }

    /// <summary>Sum of edge lengths in mm.</summary>
    public decimal PerimeterMm => Enumerable.Range(0, Count).Sum(EdgeLength);

    /// <summary>The length of edge <paramref name="index"/> → index+1, in mm.</summary>
    public decimal EdgeLength(int index) => Distance(this[index], this[index + 1]);

    /// <summary>
    /// True when the polygon has four vertices and every edge is axis-aligned.
    /// </summary>
    public bool IsRectangle => Count == 4
        && Enumerable.Range(0, 4).All(i => this[i].X == this[i + 1].X || this[i].Y == this[i + 1].Y);

    /// <summary>
    /// Angle at vertex <paramref name="index"/> in degrees: 180 minus the turn from the incoming
    /// to the outgoing edge.
    /// </summary>
    public decimal InteriorAngleDeg(int index)
    {
        var (px, py) = this[index - 1];
        var (cx, cy) = this[index];
        var (nx, ny) = this[index + 1];
        // Atan2 runs in double, so the angle carries double precision before the cast back to
        // decimal.
        double inTheta = Math.Atan2((double)(cy - py), (double)(cx - px));
        double outTheta = Math.Atan2((double)(ny - cy), (double)(nx - cx));
        // The turn is brought into (-180, 180], which puts the result in [0, 360). A 90° turn
        // gives 90; in the other winding the same corner gives 270.
        var deltaDeg = (outTheta - inTheta) * 180 / Math.PI;
        while (deltaDeg <= -180) deltaDeg += 360;
        while (deltaDeg > 180) deltaDeg -= 360;
        return (decimal)(180 - deltaDeg);
    }

    /// <summary>
    /// Distance between two points in mm. Axis-aligned edges (vertical or horizontal) use a
    /// direct difference instead of the square root.
    /// </summary>
    public static decimal Distance(PointMm a, PointMm b)
    {
        // Vertical and horizontal edges keep an exact decimal length, with no square-root
        // rounding.
        if (a.X == b.X) return Math.Abs(b.Y - a.Y);
        if (a.Y == b.Y) return Math.Abs(b.X - a.X);
        return ShapeMath.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
    }

    /// <summary>Ray-casting point-in-polygon test (boundary inclusive).</summary>
    public bool Contains(decimal x, decimal y)
    {
        var inside = false;
        for (var i = 0; i < Count; i++)
        {
            var (ax, ay) = this[i];
            var (bx, by) = this[i + 1];
            // The half-open test counts an edge only when it strictly straddles y, so a vertex on
            // the ray is not counted twice. It also skips horizontal edges, which avoids a zero
            // divisor below.
            if ((ay > y) != (by > y))
            {
                var t = ax + (bx - ax) * (y - ay) / (by - ay);
                // A point on a crossing edge is inside straight away.
                if (x == t) return true;
                if (x < t) inside = !inside;
            }
        }
        // Points on horizontal edges or at vertices are missed by the ray test, so they are caught
        // here by the segment check, gated by the bounds first.
        return inside || (Bounds.Contains(x, y) && Enumerable.Any(Enumerable.Range(0, Count), i => OnSegment(this[i], this[i + 1], x, y)));
    }

    /// <summary>
    /// Height of the longest vertical boundary edge on the side (<paramref name="right"/> for
    /// max X, left for min X); 0 when that side has no vertical edge.
    /// </summary>
    public decimal SideHeight(bool right)
    {
        var x = right ? Points.Max(p => p.X) : Points.Min(p => p.X);
        // Only edges that lie entirely on the extreme X line count. With no vertices, Max throws
        // on Points.
        return Enumerable.Range(0, Count).Where(i => this[i].X == x && this[i + 1].X == x).Select(EdgeLength).DefaultIfEmpty(0).Max();
    }

    /// <summary>
    /// The steepest slanted edge, in degrees from the X axis (0..90). 0° when the polygon has no
    /// slanted edge.
    /// </summary>
    public decimal SteepestSlopeDeg => Enumerable.Range(0, Count)
        .Where(i => this[i].X != this[i + 1].X && this[i].Y != this[i + 1].Y)
        .Select(i => ShapeMath.AngleBetweenDeg(this[i + 1].X - this[i].X, this[i + 1].Y - this[i].Y, 1, 0))
        .DefaultIfEmpty(0).Max();

    /// <summary>
    /// The polygon's silhouette at vertical line <paramref name="x"/> — the smallest Y of the
    /// non-vertical edges crossing it. Null when no such edge crosses: outside the footprint, or
    /// only vertical edges there.
    /// </summary>
    public decimal? TopAt(decimal x)
    {
        decimal? top = null;
        for (var i = 0; i < Count; i++)
        {
            var (ax, ay) = this[i];
            var (bx, by) = this[i + 1];
            // Vertical edges are skipped, so bx - ax below is never zero; an edge end at exactly x
            // still counts.
            if (ax == bx || x < Math.Min(ax, bx) || x > Math.Max(ax, bx)) continue;
            var y = ay + (by - ay) * (x - ax) / (bx - ax);
            top = top is null ? y : Math.Min(top.Value, y);
        }
        return top;
    }

    /// <summary>Point on the closed segment a→b? (cross product within epsilon plus the bounding box)</summary>
    private static bool OnSegment(PointMm a, PointMm b, decimal x, decimal y)
        => Math.Abs((b.X - a.X) * (y - a.Y) - (b.Y - a.Y) * (x - a.X)) < 0.001m
            && x >= Math.Min(a.X, b.X) && x <= Math.Max(a.X, b.X)
            && y >= Math.Min(a.Y, b.Y) && y <= Math.Max(a.Y, b.Y);

    /// <summary>
    /// Mirrored across the vertical line X=<paramref name="axisX"/> (opening handedness) — a new
    /// polygon with the reversed vertex order so the winding stays consistent.
    /// </summary>
    public PolygonMm MirrorX(decimal axisX)
        => new(Points.Reverse().Select(p => new PointMm(2 * axisX - p.X, p.Y)).ToList());
}
