namespace RalraRa.Core.Constructions;

using RalraRa.Core.Common;

/// <summary>
/// Shaped top outline of a construction: ordered control points from the left jamb to the right jamb, each giving
/// a height above the sill at a horizontal position, with the silhouette running straight between them.
/// </summary>
public sealed class ConstructionShape
{
    /// <summary>Control points from the left jamb to the right jamb: x across, height above the sill (straight between).</summary>
    public List<ShapePoint> Top { get; set; } = [];

    /// <summary>
    /// Copies every point, so editing the clone's control points never changes this shape.
    /// </summary>
    public ConstructionShape DeepClone() => new()
    {
        Top = Top.Select(p => new ShapePoint(p.XMm, p.HeightMm)).ToList(),
    };

    /// <summary>Whether any control point lies off the rectangle height.</summary>
    public bool IsShapedFor(decimal heightMm) => Top.Any(p => p.HeightMm != heightMm);

    /// <summary>Height of the top silhouette at a horizontal position inside the part (between the first and last point).</summary>
    public decimal? HeightAt(decimal xMm)
    {
        // Segments are walked left to right and the first one containing x wins, so at a shared
        // control point the left segment gives the height.
        for (var i = 0; i + 1 < Top.Count; i++)
        {
            var a = Top[i];
            var b = Top[i + 1];
            // The b.XMm > a.XMm test skips zero-width segments, which would otherwise divide by
            // zero.
            if (xMm >= a.XMm && xMm <= b.XMm && b.XMm > a.XMm)
                return a.HeightMm + (b.HeightMm - a.HeightMm) * (xMm - a.XMm) / (b.XMm - a.XMm);
        }

        // Null for an x outside the first and last point or for fewer than two points.
        return null;
    }

    /// <summary>The shape silhouette as a closed polygon in part-local mm (y down): from the bottom-left corner over the top points to the bottom-right corner.</summary>
    public PolygonMm Outline(decimal widthMm, decimal heightMm)
    {
        // Heights turn into y-down coordinates: a point of height h lands at heightMm - h, so full
        // height sits on y 0 and the sill on y heightMm.
        var points = new List<PointMm> { new(0m, heightMm) };
        points.AddRange(Top.Select(p => new PointMm(p.XMm, heightMm - p.HeightMm)));
        points.Add(new PointMm(widthMm, heightMm));

        // Drops consecutive repeats, for example a top end at height 0 equal to the bottom corner,
        // so the polygon has no zero-length edges.
        var distinct = new List<PointMm>();
        foreach (var point in points.Where(point => distinct.Count == 0 || distinct[^1] != point))
            distinct.Add(point);
        // Removes a closing point equal to the start, since the polygon is closed implicitly.
        if (distinct.Count > 1 && distinct[^1] == distinct[0])
            distinct.RemoveAt(distinct.Count - 1);
        return new PolygonMm(distinct);
    }

    /// <summary>Checks the control points: the first at x 0, the last at the full width, x strictly increasing; heights within the part, the highest at full height, inner points above the sill, and not both ends at the sill.</summary>
    public IReadOnlyList<ValidationError> Validate(decimal widthMm, decimal heightMm)
    {
        var errors = new List<ValidationError>();
        // One point error covers too few points, wrong end positions and any x that does not
        // strictly increase.
        if (Top.Count < 2 || Top[0].XMm != 0m || Top[^1].XMm != widthMm ||
            Top.Zip(Top.Skip(1)).Any(pair => pair.Second.XMm <= pair.First.XMm))
            errors.Add(new ValidationError(nameof(Construction.Shape), "Validation_Shape_Points", widthMm));
        // Inner points exclude both ends; with two or fewer points there are none.
        var inside = Top.Count > 2 ? Top.Skip(1).Take(Top.Count - 2) : [];
        // Count 0 is checked first because Max on an empty list throws.
        if (Top.Count == 0 || Top.Any(p => p.HeightMm < 0 || p.HeightMm > heightMm) ||
            Top.Max(p => p.HeightMm) != heightMm || inside.Any(p => p.HeightMm <= 0) ||
            (Top.Count >= 2 && Top[0].HeightMm == 0m && Top[^1].HeightMm == 0m))
            errors.Add(new ValidationError(nameof(Construction.Shape), "Validation_Shape_Heights", heightMm));
        return errors;
    }

    /// <summary>Whether the fill is an opening sash fill (turn, tilt or tilt-turn).</summary>
    public static bool AllowsSashFill(FieldFill fill) => fill is FieldFill.Turn or FieldFill.Tilt or FieldFill.TiltTurn;

    /// <summary>The fields inside a shaped part whose region — the outline clipped down the splits — is not exactly a rectangle.</summary>
    public static IReadOnlySet<Guid> ShapedFieldIds(Construction construction)
    {
        // Fails fast on null before the local function is defined.
        ArgumentNullException.ThrowIfNull(construction);
        var ids = new HashSet<Guid>();
        void Visit(ConstructionNode node, TaggedPolygon<int> region)
        {
            switch (node)
            {
                // Regions with two or fewer points are degenerate slivers and are not reported;
                // leaves of other node kinds are ignored.
                case FieldNode field when region.Count > 2 && !region.Polygon.IsRectangle:
                    ids.Add(field.Id);
                    break;
                case SplitNode split:
                    var vertical = split.Orientation == SplitOrientation.Vertical;
                    // First gets the side below the split position and Second the side above it,
                    // along the split's axis.
                    Visit(split.First, region.Clip(vertical, split.PositionMm, false, 0));
                    Visit(split.Second, region.Clip(vertical, split.PositionMm, true, 0));
                    break;
            }
        }

        // An unshaped construction yields an empty set without walking the tree.
        if (!construction.IsShaped)
            return ids;
        var outline = construction.Shape.Outline(construction.WidthMm, construction.HeightMm);
        // Every vertex carries tag 0 to start; Clip works on the tagged polygon.
        Visit(construction.Root, new TaggedPolygon<int>(outline.Points, [.. outline.Points.Select(_ => 0)]));
        return ids;
    }

    /// <summary>Trapezoid top: <paramref name="leftHeightMm"/> at the left jamb, <paramref name="rightHeightMm"/> at the right one, and <paramref name="flatMm"/> of flat top from the higher side (0 — none).</summary>
    public static ConstructionShape Trapezoid(decimal widthMm, decimal leftHeightMm, decimal rightHeightMm, decimal flatMm = 0m)
    {
        // Example: width 1380, left 800, right 1550, flat 270 gives points (0, 800), (1110, 1550),
        // (1380, 1550).
        var points = new List<ShapePoint> { new(0m, leftHeightMm) };
        // Equal heights leave no slope, so no flat point is added and the top stays one straight
        // segment.
        if (flatMm > 0 && leftHeightMm != rightHeightMm)
            points.Add(leftHeightMm > rightHeightMm ? new ShapePoint(flatMm, leftHeightMm) : new ShapePoint(widthMm - flatMm, rightHeightMm));
        points.Add(new ShapePoint(widthMm, rightHeightMm));
        return new ConstructionShape { Top = points };
    }

    /// <summary>Gable top: <paramref name="sideHeightMm"/> at both jambs and the ridge of <paramref name="ridgeHeightMm"/> at <paramref name="ridgeXMm"/>.</summary>
    public static ConstructionShape Gable(decimal widthMm, decimal sideHeightMm, decimal ridgeXMm, decimal ridgeHeightMm) => new()
    {
        Top = [new ShapePoint(0m, sideHeightMm), new ShapePoint(ridgeXMm, ridgeHeightMm), new ShapePoint(widthMm, sideHeightMm)],
    };
}
