using System.Globalization;

namespace RalraRa.Core.Constructions;

/// <summary>
/// Read-only top contour of a polygonal glazing pane.
/// </summary>
public static class GlassOutline
{
    /// <summary>Format a pane outline in the stable invariant <c>x:h;…</c> representation.</summary>
    public static string Of(PolygonMm glass)
    {
        // The outline text depends only on the top contour, so panes with the same top but
        // different bottoms format alike.
        ArgumentNullException.ThrowIfNull(glass);
        return Format(Top(glass));
    }

    /// <summary>
    /// Ordered left-to-right contour points above the bottom boundary, relative to the pane
    /// origin. For a rectangle this is exactly two points (<c>X:0</c> and <c>X:width</c>).
    /// </summary>
    public static IReadOnlyList<(decimal X, decimal Height)> Top(PolygonMm glass)
    {
        ArgumentNullException.ThrowIfNull(glass);
        var bounds = glass.Bounds;
        // The start is the leftmost vertex whose incoming edge runs along the bottom boundary.
        // With no such vertex, index 0 is used. Index i - 1 at i = 0 relies on the polygon indexer
        // wrapping.
        var start = Enumerable.Range(0, glass.Count)
            .Where(i => glass[i].Y == bounds.Bottom && glass[i - 1].Y == bounds.Bottom)
            .OrderBy(i => glass[i].X)
            .DefaultIfEmpty(0)
            .First();
        // Indexes run past Count from start, so this reads one full lap of the ring beginning at
        // the chosen bottom vertex.
        var points = Enumerable.Range(0, glass.Count).Select(i => glass[start + i]).ToList();
        // Closed glass polygons legitimately contain the corner twice; keep only its direction changes.
        if (points.Count > 1 && points[1].X == points[0].X) { points.RemoveAt(0); }
        if (points.Count > 1 && points[^2].X == points[^1].X) { points.RemoveAt(points.Count - 1); }
        // X becomes relative to the left bound and Y becomes height above the bottom. For example,
        // a point at (1200, 300) on a pane with X 1000 and Bottom 800 gives (200, 500).
        return points.Select(p => (p.X - bounds.X, bounds.Bottom - p.Y)).ToList();
    }

    /// <summary>Format a non-back contour: <c>x:h;…</c> with invariant decimal values.</summary>
    public static string Format(IEnumerable<(decimal X, decimal Height)> points) =>
        string.Join(";", points.Select(p => $"{p.X.Normalize().ToString(CultureInfo.InvariantCulture)}:{p.Height.Normalize().ToString(CultureInfo.InvariantCulture)}"));

    /// <summary>Parse a non-back contour into invariant decimal points.</summary>
    public static IReadOnlyList<(decimal X, decimal Height)> Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) { return []; }
        var result = new List<(decimal, decimal)>();
        foreach (var pair in text.Split(';'))
        {
            var parts = pair.Split(':');
            // Any malformed pair rejects the whole text, so a partly readable contour never yields
            // partial points.
            if (parts.Length != 2 || !decimal.TryParse(parts[0], NumberStyles.Number, CultureInfo.InvariantCulture, out var x) || !decimal.TryParse(parts[1], NumberStyles.Number, CultureInfo.InvariantCulture, out var h)) { return []; }
            result.Add((x, h));
        }
        return result;
    }

    /// <summary>Normalized left/right height samples of a non-back curve; empty means the curve needs sampling.</summary>
    public static (decimal Left, decimal Right) SideHeights(IReadOnlyList<(decimal X, decimal Height)> top) =>
        top.Count == 0 ? (0, 0) : (top[0].Height, top[^1].Height);

    /// <summary>The processed root polygon: non-back curve plus bottom edge.</summary>
    public static IReadOnlyList<(decimal X, decimal Y)> Polygon(IReadOnlyList<(decimal X, decimal Height)> top, decimal widthMm)
    {
        if (top.Count == 0) { return []; }
        var ring = new List<(decimal, decimal)>();
        // The bottom-left corner is added only when the contour does not already start there, so
        // the ring holds no duplicate vertex.
        if (top[0].Height != 0 || top[0].X != 0) { ring.Add((0, 0)); }
        ring.AddRange(top);
        if (top[^1].Height != 0 || top[^1].X != widthMm) { ring.Add((widthMm, 0)); }
        return ring;
    }
}

internal static class DecimalText
{
    /// <summary>
    /// Dividing by one with the maximum scale drops trailing zeros, so 2.50m formats as "2.5" and
    /// the text stays stable.
    /// </summary>
    public static decimal Normalize(this decimal value) => value / 1.0000000000000000000000000000m;
}
