using RalraRa.Core.Constructions;
using RalraRa.Core.Geometry;

namespace RalraRa.Drawing;

/// <summary>One elevation/section view of the frame.</summary>
public enum DrawingView
{
    /// <summary>From inside the building, looking out.</summary>
    Inside,
    /// <summary>From outside, looking in.</summary>
    Outside,
}

/// <summary>
/// A straight segment of the elevation, in millimetres.
/// </summary>
public readonly record struct LineMm(decimal X1, decimal Y1, decimal X2, decimal Y2);

public static class OpeningSymbols
{
    /// <summary>
    /// The opening symbol's lines for one field, in millimetres.
    /// </summary>
    public static IReadOnlyList<LineMm> Lines(FieldGeometry field)
    {
        ArgumentNullException.ThrowIfNull(field);
        if (field.Sash is null)
        {
            return Array.Empty<LineMm>();
        }

        // A shaped light has no axis-aligned rectangle to hang a symbol on.
        var sketch = field.Sash.LightShape;
        if (sketch is not null)
        {
            return ShapedLines(sketch, field.Field);
        }

        var light = field.Sash.Light;
        var middleHeight = light.Y + light.Height / 2;
        var middle = light.X + light.Width / 2;
        var lines = new List<LineMm>();

        if (field.Field.Fill.HasHingeSide())
        {
            if (field.Field.Hinge == HingeSide.Left)
            {
                lines.Add(new LineMm(light.X, middleHeight, light.Right, light.Y));
                lines.Add(new LineMm(light.X, middleHeight, light.Right, light.Bottom));
            }
            else
            {
                lines.Add(new LineMm(light.Right, middleHeight, light.X, light.Y));
                lines.Add(new LineMm(light.Right, middleHeight, light.X, light.Bottom));
            }
        }

        // A tilt-turn fill gets both the turn lines above and these tilt lines, overlaid.
        if (field.Field.Fill == FieldFill.Tilt || field.Field.Fill == FieldFill.TiltTurn)
        { // pictograph: hinged at the foot
            lines.Add(new LineMm(middle, light.Bottom, light.X, light.Y));
            lines.Add(new LineMm(middle, light.Bottom, light.Right, light.Y));
        }

        if (field.Field.Fill == FieldFill.TopHung)
        { // pictograph: hinged at the head
            lines.Add(new LineMm(middle, light.Y, light.X, light.Bottom));
            lines.Add(new LineMm(middle, light.Y, light.Right, light.Bottom));
        }

        // Sliding is checked separately from hinging, so a fill that is both gets both symbols.
        if (field.Field.Fill.IsSliding())
        {
            lines.AddRange(
                SlideArrow(light, field.Field.SlideTo, field.Field.Fill == FieldFill.LiftSliding));
        }

        return lines;
    }

    /// <summary>
    /// The lines of a shaped light, drawn between the extreme left and right of
    /// its outline.
    /// </summary>
    private static List<LineMm> ShapedLines(PolygonMm light, FieldNode field)
    {
        var left = light.Points.Min(p => p.X);
        var right = light.Points.Max(p => p.X);
        var lines = new List<LineMm>();
        if (field.Fill == FieldFill.Turn || field.Fill == FieldFill.TiltTurn)
        { // pictograph: turn, apex on the hinged side
            // The apex sits at the middle of the hinged side; the lines open out to the top and
            // bottom of the leaf side.
            var (hinge, leaf) = field.Hinge == HingeSide.Left ? (left, right) : (right, left);
            (decimal hingeTop, decimal hingeBottom) = Extent(hinge, light);
            (decimal leafTop, decimal leafBottom) = Extent(leaf, light);
            var waist = (hingeTop + hingeBottom) / 2;
            lines.Add(new LineMm(hinge, waist, leaf, leafTop));
            lines.Add(new LineMm(hinge, waist, leaf, leafBottom));
        }
        if (field.Fill == FieldFill.Tilt || field.Fill == FieldFill.TiltTurn)
        { // pictograph: tilt
            var top = light.Points.Max(p => p.Y);
            var middle = (left + right) / 2;
            lines.Add(new LineMm(middle, top, left, Extent(left, light).Top));
            lines.Add(new LineMm(middle, top, right, Extent(right, light).Top));
        }

        return lines;
    }

    /// <summary>The extreme top and bottom of one elevation line.</summary>
    private static (decimal Top, decimal Bottom) Extent(decimal x, PolygonMm light)
    {
        // Only vertices lying exactly at this x count; Min and Max throw if none do, so x must be
        // a vertex of the outline.
        var along = light.Points.Where(p => p.X == x);
        return (along.Min(p => p.Y), along.Max(p => p.Y));
    }

    private static IEnumerable<LineMm> SlideArrow(RectMm r, SlideDirection to, bool lift)
    {
        decimal y = r.Y + r.Height / 2;
        // The shaft spans 60 % of the light width, centred; the head is 30 % of half the shaft but
        // at most 8 % of the light height. A 1000 by 500 mm light gives a 600 mm shaft with a 40
        // mm head.
        decimal halfShaft = r.Width * 0.3m;
        decimal center = r.X + r.Width / 2;
        // Sign flips the arrow so the same code draws it pointing left or right.
        decimal sign = to == SlideDirection.Right ? 1 : -1;
        decimal tip = center + (sign * halfShaft);
        decimal tail = center - (sign * halfShaft);
        decimal head = Math.Min(halfShaft * 0.3m, r.Height * 0.08m);
        yield return new LineMm(tail, y, tip, y);
        yield return new LineMm(tip, y, tip - (sign * head), y - (head * 0.6m));
        yield return new LineMm(tip, y, tip - (sign * head), y + (head * 0.6m));
        if (lift)
        { // pictograph: lift mark at the tail end
            // The lift mark rises upward from the tail, 1.5 times the head length.
            yield return new LineMm(tail, y, tail, y - (head * 1.5m));
        }
    }

    /// <summary>
    /// Dashed when the sash opens away from the viewer: opening outward seen from inside, or inward
    /// seen from outside.
    /// </summary>
    public static bool IsDashed(OpeningDirection direction, DrawingView view)
        => (direction == OpeningDirection.Outward) == (view == DrawingView.Inside);

    /// <summary>
    /// Whether a handle is drawn in this view: always from inside, and from
    /// outside only for a fill that carries one on both sides.
    /// </summary>
    public static bool IsHandleVisible(FieldFill fill, DrawingView view)
        => view == DrawingView.Inside || fill == FieldFill.DoorLeaf;

    /// <summary>
    /// Whether a field carries a handle in this view; a sliding leaf with a key
    /// lock shows it from both sides.
    /// </summary>
    public static bool IsHandleVisible(FieldNode field, DrawingView view)
    {
        ArgumentNullException.ThrowIfNull(field);
        // A sliding leaf with a key lock shows its handle even from outside.
        return IsHandleVisible(field.Fill, view)
            || (field.Fill.IsSliding() && field.HasKeyLock);
    }

    /// <summary>Where one field's handle goes, and which bearing it keeps.</summary>
    /// <returns>Null when the field has no handle.</returns>
    public static (decimal X, decimal Y, bool Horizontal)?
        Handle(FieldGeometry field, HandleHeightRule? rule = null)
    {
        ArgumentNullException.ThrowIfNull(field);
        SashGeometry? sash = field.Sash;
        if (sash is null || field.IsPassive)
        { // a fixed pane has no leaf to hang a handle on
            return null;
        }

        // The handle is set in by half the profile face width from the sash edge.
        decimal faceOffset = sash.Profile.FaceWidthMm / 2; // under the visible face, off the bead
        if (field.Field.Fill == FieldFill.Tilt)
        { // tilt: the handle at the head, under the top frame
            decimal x = sash.Outer.X + (sash.Outer.Width / 2);
            // A shaped sash takes its top at the handle's x, so the handle stays under a sloped or
            // curved head.
            decimal ceiling = sash.OuterShape?.TopAt(x) ?? sash.Outer.Y;
            return (x, ceiling + faceOffset, Horizontal: true);
        }

        if (field.Field.Fill == FieldFill.TopHung)
        { // top-hung: the handle at the foot, over the bottom frame
            return (
                sash.Outer.X + (sash.Outer.Width / 2),
                sash.Outer.Bottom - faceOffset,
                Horizontal: true);
        }

        // The handle sits on the closing edge: opposite the hinge, and for a sliding leaf on the
        // edge that trails when it slides. Sliding left puts it at the right edge.
        decimal handleX = field.Field.Fill.IsSliding()
            ? (field.Field.SlideTo == SlideDirection.Left ? sash.Outer.Right - faceOffset : sash.Outer.X + faceOffset)
            : (field.Field.Hinge == HingeSide.Left ? sash.Outer.Right - faceOffset : sash.Outer.X + faceOffset);
        // A rule that gives no height for this field puts the handle at half the sash height,
        // measured up from its foot.
        decimal handleTop = (rule ?? HandleHeightRule.Default).HeightMm(field) ?? sash.Outer.Height / 2;
        return (handleX, sash.Outer.Bottom - handleTop, Horizontal: false);
    }
}
