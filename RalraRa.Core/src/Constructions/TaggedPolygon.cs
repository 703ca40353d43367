/*
 * Holds a polygon with one tag per edge and reshapes it while carrying the tags along. Offset
 * moves each edge inward by a distance chosen per tag, and Clip cuts the polygon along an
 * axis-aligned line. Both finish with Simplify, which removes duplicate and redundant collinear
 * vertices.
 */
using RalraRa.Core.Geometry;

namespace RalraRa.Core.Constructions;

internal sealed class TaggedPolygon<T>
{
    public TaggedPolygon(IReadOnlyList<PointMm> points, IReadOnlyList<T> tags)
    {
        if (points.Count != tags.Count) throw new ArgumentException("One tag per edge is required.", nameof(tags));
        Polygon = new PolygonMm(points); Tags = tags;
    }
    public PolygonMm Polygon { get; }
    public IReadOnlyList<T> Tags { get; }
    public int Count => Polygon.Count;
    public PointMm Start(int edge) => Polygon[edge];
    public PointMm End(int edge) => Polygon[edge + 1];
    /// <summary>
    /// Wraps any index, negatives included: with 4 edges, Tag(-1) and Tag(7) both give tag 3.
    /// </summary>
    public T Tag(int edge) => Tags[(edge % Count + Count) % Count];

    public static TaggedPolygon<T> FromRect(RectMm rect, T left, T top, T right, T bottom)
        => new(PolygonMm.FromRect(rect).Points, [left, top, right, bottom]);

    /// <summary>
    /// Unit vector a quarter turn left of the edge direction, so the edge (0,0)→(10,0) gives (0,1).
    /// A zero-length edge gives (0,0), so Offset leaves that edge in place.
    /// </summary>
    public (decimal X, decimal Y) InwardNormal(int edge)
    {
        var a = Start(edge); var b = End(edge);
        var length = PolygonMm.Distance(a, b);
        return length == 0 ? (0, 0) : (-(b.Y - a.Y) / length, (b.X - a.X) / length);
    }
    /// <summary>
    /// Shifts each edge by the distance its tag maps to. Vertex i is then rebuilt where shifted
    /// edge i−1 meets shifted edge i; when those two edges are parallel, it falls back to the
    /// shifted start of edge i.
    /// </summary>
    public TaggedPolygon<T> Offset(Func<T, decimal> inwardMm)
    {
        int n = Count;
        var edges = Enumerable.Range(0, n).Select(i =>
        {
            var (nx, ny) = InwardNormal(i);
            decimal distance = inwardMm(Tag(i));
            var a = Start(i); var b = End(i);
            return (Point: new PointMm(a.X + nx * distance, a.Y + ny * distance), DeltaX: b.X - a.X, DeltaY: b.Y - a.Y);
        }).ToList();
        var points = new List<PointMm>(n);
        for (int i = 0; i < n; i++)
        {
            var prev = edges[(i + n - 1) % n]; var next = edges[i];
            points.Add(Intersect(prev.Point, prev.DeltaX, prev.DeltaY, next.Point, next.DeltaX, next.DeltaY) ?? next.Point);
        }
        return new TaggedPolygon<T>(points, Tags).Simplify();
    }
    /// <summary>
    /// Keeps the side of the line x = value (vertical) or y = value, with the line itself counting
    /// as inside. The edge along the cut takes tag, while an edge that re-enters keeps its own tag.
    /// </summary>
    public TaggedPolygon<T> Clip(bool vertical, decimal value, bool keepGreater, T tag)
    {
        var output = new List<PointMm>(); var tags = new List<T>();
        bool Inside(PointMm p) => keepGreater ? (vertical ? p.X : p.Y) >= value : (vertical ? p.X : p.Y) <= value;
        // Only called when a and b lie on opposite sides, so the divisor is never zero.
        PointMm Cross(PointMm a, PointMm b)
        {
            if (vertical) { var t = (value - a.X) / (b.X - a.X); return new PointMm(value, ShapeMath.Coordinate(a.Y + (b.Y - a.Y) * t)); }
            var u = (value - a.Y) / (b.Y - a.Y); return new PointMm(ShapeMath.Coordinate(a.X + (b.X - a.X) * u), value);
        }
        for (int i = 0; i < Count; i++)
        {
            var a = Start(i); var b = End(i); bool ai = Inside(a), bi = Inside(b);
            if (ai) { output.Add(a); tags.Add(Tag(i)); if (!bi) { output.Add(Cross(a, b)); tags.Add(tag); } }
            else if (bi) { output.Add(Cross(a, b)); tags.Add(Tag(i)); }
        }
        return new TaggedPolygon<T>(output, tags).Simplify();
    }

    /// <summary>
    /// Restarts the scan after each removal and stops once nothing changes or only two points
    /// remain. It drops a vertex equal to its successor, or one joining two same-tag collinear
    /// edges: (0,0),(5,0),(10,0) becomes a single edge.
    /// </summary>
    public TaggedPolygon<T> Simplify()
    {
        var points = Polygon.Points.ToList(); var tags = Tags.ToList();
        bool changed = true;
        while (changed && points.Count > 2)
        {
            changed = false;
            for (int i = 0; i < points.Count && points.Count > 2; i++)
            {
                int next = (i + 1) % points.Count;
                if (points[i] == points[next]) { points.RemoveAt(i); tags.RemoveAt(i); changed = true; break; }
                int previous = (i + points.Count - 1) % points.Count;
                if (EqualityComparer<T>.Default.Equals(tags[previous], tags[i]) && Collinear(points[previous], points[i], points[next]))
                { points.RemoveAt(i); tags.RemoveAt(i); changed = true; break; }
            }
        }
        return new TaggedPolygon<T>(points, tags);
    }
    /// <summary>
    /// Keeps the points and maps the tags in order, so each edge keeps its index.
    /// </summary>
    public TaggedPolygon<TOther> Retag<TOther>(Func<T, TOther> map) => new(Polygon.Points, Tags.Select(map).ToList());
    private static bool Collinear(PointMm a, PointMm b, PointMm c)
        => Math.Abs((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X)) < 0.000001m;
    /// <summary>
    /// Solves p + t·(dx,dy) = q + s·(ex,ey) for t using 2D cross products; returns null when the
    /// two directions are near parallel.
    /// </summary>
    private static PointMm? Intersect(PointMm p, decimal dx, decimal dy, PointMm q, decimal ex, decimal ey)
    {
        decimal denominator = dx * ey - dy * ex;
        if (Math.Abs(denominator) < 0.0000001m) return null;
        decimal t = ((q.X - p.X) * ey - (q.Y - p.Y) * ex) / denominator;
        return new PointMm(ShapeMath.Coordinate(p.X + dx * t), ShapeMath.Coordinate(p.Y + dy * t));
    }
}
