using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;

namespace RalraRa.Core.Bom;

/// <summary>
/// Sash bars. A rectangular sash is cut 45°/45°, a shaped one along its outline with the
/// inner half-angles; the cutting length adds the weld allowance twice, and the handle
/// height follows the system's handle-height rule.
/// </summary>
public sealed class SashRule : IBomRule
{
    public void Apply(BomContext context, BomBuilder builder)
    {
        var weld = context.WeldAllowanceMm;
        // The handle-height rule is chosen once per system and applied to every sash field.
        var handleRule = HandleHeightRule.For(context.System);

        foreach (var field in context.Fields)
        {
            var sash = field.Geometry.Sash;
            if (sash is null)
                continue;

            // Door leaves are listed as DoorLeaf rather than Sash.
            var element = SashElement(field);
            void Member(MemberSides side, decimal length) =>
                builder.AddProfile(
                    BomGroup.Profiles, element, field.Number,
                    side, sash.Profile, length, 45m, 45m,
                    handleHeightMm: handleRule.HeightMm(field.Geometry),
                    handleSide: HandleHeightRule.HandleSide(field.Node));

            // A shaped sash takes the place of the four rectangular members; its handle height is
            // handled there.
            if (sash.OuterShape is { } outline)
            {
                ShapedSash(context, builder, field, sash, outline, element, handleRule);
                continue;
            }

            // Rectangular sash: opposite members of equal outer length.
            var outerLength = sash.Outer.Width + 2m * weld;
            var outerHeight = sash.Outer.Height + 2m * weld;

            Member(MemberSides.Top, outerLength);
            Member(MemberSides.Bottom, outerLength);
            Member(MemberSides.Left, outerHeight);
            Member(MemberSides.Right, outerHeight);
        }
    }

    /// <summary>
    /// A shaped sash, cut along its outline: each edge is a member whose target length
    /// is its true length and whose ends are the inner half-angles. Only the longest
    /// piece on the handle side carries the handle height.
    /// </summary>
    private static void ShapedSash(BomContext context, BomBuilder builder, BomField field,
        SashGeometry sash, PolygonMm outline, BomElement element,
        HandleHeightRule handleRule)
    {
        var weld = context.WeldAllowanceMm;
        // Shaped sashes are still cut when the system's limits are unverified, but with a warning.
        if (!context.System.ShapedSashLimitsVerified)
            builder.Warn("Bom_ShapedSashUnverified", field.Number);
        if (handleRule.IsLowered(field.Geometry))
            builder.Warn("Bom_ShapedHandleLowered", field.Number,
                handleRule.HeightMm(field.Geometry));

        decimal Half(int point)
            => ShapeMath.RoundAngle(outline.InteriorAngleDeg(point) / 2m);

        var handle = handleRule.HeightMm(field.Geometry);
        var handleSide = HandleHeightRule.HandleSide(field.Node);

        var pieces = new List<(MemberSides Side, decimal Length, decimal Start, decimal End)>();
        for (int seg = 0; seg < outline.Count; seg++)
        {
            var a = outline[seg];
            var b = outline[seg + 1];
            var len = ShapeMath.RoundLength(outline.EdgeLength(seg));
            var h = Half(seg);
            var h1 = Half(seg + 1);
            // The outline runs up the left side, over the top and down the right side, so a
            // horizontal edge counts as the bottom only when it runs right to left; every other
            // non-vertical edge, sloped ones included, becomes the top.
            var side = a.X == b.X
                ? (a.Y > b.Y ? MemberSides.Left : MemberSides.Right)
                : (a.Y == b.Y && a.X > b.X ? MemberSides.Bottom : MemberSides.Top);
            // Seen from outside the sash, the angle at an edge's left end belongs to
            // the preceding edge: the bottom edge reads its ends right-to-left and
            // the left edge top-to-bottom.
            var mirrored = side is MemberSides.Bottom or MemberSides.Left;
            var (start, end) = mirrored ? (h1, h) : (h, h1);
            pieces.Add((side, len + 2m * weld, start, end));
        }

        // Picks the longest piece on the handle side; if none lies on that side the result is null
        // and no piece gets a handle height.
        var handlePiece = pieces
            .Select((p, i) => (Piece: p, i))
            .Where(t => t.Piece.Side == handleSide)
            .OrderByDescending(t => t.Piece.Length)
            .Select(t => (int?)pieces.IndexOf(t.Piece))
            .FirstOrDefault();

        for (int piece = 0; piece < pieces.Count; piece++)
        {
            var (side, length, start, end) = pieces[piece];
            builder.AddProfile(BomGroup.Profiles, element, field.Number, side, sash.Profile,
                length, start, end,
                handleHeightMm: piece == handlePiece ? handle : null,
                handleSide: piece == handlePiece ? handleSide : MemberSides.None);
        }
    }

    /// <summary>
    /// Cutting-list element of a sash — the leaf of a door is labelled as such.
    /// </summary>
    internal static BomElement SashElement(BomField field)
        => field.Node.Fill == FieldFill.DoorLeaf ? BomElement.DoorLeaf : BomElement.Sash;
}
