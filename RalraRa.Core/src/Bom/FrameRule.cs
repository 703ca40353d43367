using RalraRa.Core.Catalog;

namespace RalraRa.Core.Bom;

/// <summary>
/// Leading BOM rule: the fixed frame members and the optional threshold (corner mitres
/// 45°, sill connection style, threshold deduction). A curtain wall has no frame and is
/// handled by <see cref="CurtainWallRule"/>.
/// </summary>
public sealed class FrameRule : IBomRule
{
    public void Apply(BomContext context, BomBuilder builder)
    {
        // A curtain wall has no frame; its members come only from CurtainWallRule.
        if (context.Geometry.CurtainWall is not null)
            return;

        var frame = context.Profiles.Frame;
        var threshold = context.Geometry.Frame.Threshold;
        var weld = context.WeldAllowanceMm;
        var width = context.Construction.WidthMm;
        var height = context.Construction.HeightMm;

        void Member(BomElement element, MemberSides side, Profile profile, decimal length,
            decimal start, decimal end) =>
            builder.AddProfile(BomGroup.Profiles, element, null, side, profile,
                length, start, end);

        // A shaped outline takes the place of the whole rectangular breakdown below.
        if (context.Geometry.Frame.OuterShape is { } outline)
        {
            ShapedMembers(context, outline, Member);
            return;
        }

        // Rectangular window. The top member always spans the full outer width with
        // 45° mitres; the bottom is the frame or the threshold, depending on the
        // system's threshold joint.
        Member(BomElement.Frame, MemberSides.Top, frame,
            width + 2m * weld, 45m, 45m);
        // Without a threshold all four frame members are mitred 45° and carry the weld allowance
        // at both ends.
        if (threshold is null)
        {
            Member(BomElement.Frame, MemberSides.Bottom, frame,
                width + 2m * weld, 45m, 45m);
            Member(BomElement.Frame, MemberSides.Left, frame,
                height + 2m * weld, 45m, 45m);
            Member(BomElement.Frame, MemberSides.Right, frame,
                height + 2m * weld, 45m, 45m);
        }
        else if (context.System.ThresholdJoint == CutJoint.Mitre45)
        {
            Member(BomElement.Frame, MemberSides.Left, frame,
                height + 2m * weld, 45m, 45m);
            Member(BomElement.Frame, MemberSides.Right, frame,
                height + 2m * weld, 45m, 45m);
            Member(BomElement.Threshold, MemberSides.Bottom, threshold,
                width + 2m * weld, 45m, 45m);
        }
        else
        {
            // 90° sill style: the side members end square on the threshold, which runs
            // between them less both frame faces and the threshold deduction.
            Member(BomElement.Frame, MemberSides.Left, frame,
                height + weld, 45m, 90m);
            Member(BomElement.Frame, MemberSides.Right, frame,
                height + weld, 45m, 90m);
            // A frame-threshold pair without a deduction rule deducts nothing.
            var deduction = context.Profiles
                .Rule(ProfileRuleKind.ThresholdDeduction, frame, threshold) ?? 0m;
            // Example: width 1000 mm, 68 mm frame faces and an 8 mm deduction give 1000 - 136 - 8
            // = 856 mm.
            Member(BomElement.Threshold, MemberSides.Bottom, threshold,
                width - 2m * frame.FaceWidthMm - deduction, 90m, 90m);
        }
    }

    /// <summary>
    /// A shaped frame, cut along its outline: each edge is a member of its true length
    /// whose ends carry the inner half-angles, except where a butted threshold meets
    /// the side members at 90°.
    /// </summary>
    private static void ShapedMembers(BomContext context, Constructions.PolygonMm outline,
        Action<BomElement, MemberSides, Profile, decimal, decimal, decimal> member)
    {
        decimal Half(int point)
            => Constructions.ShapeMath.RoundAngle(outline.InteriorAngleDeg(point) / 2m);

        var frame = context.Profiles.Frame;
        var threshold = context.Geometry.Frame.Threshold;
        var weld = context.WeldAllowanceMm;
        var buttedSill = threshold is not null
                         && context.System.ThresholdJoint == CutJoint.Butt90;

        // Members are listed top edges first, then the bottom, the right and the
        // left side.
        var edges = new List<(int Order, BomElement Element, MemberSides Side, Profile Profile,
            decimal Length, decimal Start, decimal End)>();

        for (int seg = 0; seg < outline.Count; seg++)
        {
            var a = outline[seg];
            // Reads one past the last index for the closing edge, so the outline indexer must wrap
            // back to the first point.
            var b = outline[seg + 1];
            var len = Constructions.ShapeMath.RoundLength(outline.EdgeLength(seg));
            var h = Half(seg);
            var h1 = Half(seg + 1);

            if (a.X == b.X)
            {
                // A vertical edge running downward is taken as the right side, one running upward
                // as the left; the outline's winding decides which is which.
                bool right = a.Y < b.Y;
                // The right side reads its ends in the opposite order to the left, so the outer
                // mitre is always the first angle given.
                var (topHalf, bottomHalf) = right ? (h, h1) : (h1, h);
                // With a butted sill a side member keeps the weld allowance only at its top end,
                // since its foot meets the threshold square.
                edges.Add(buttedSill
                    ? (right ? 2 : 3, BomElement.Frame,
                        right ? MemberSides.Right : MemberSides.Left, frame,
                        len + weld, topHalf, 90m)
                    : (right ? 2 : 3, BomElement.Frame,
                        right ? MemberSides.Right : MemberSides.Left, frame,
                        len + 2m * weld, topHalf, bottomHalf));
            }
            else if (a.Y == b.Y && a.Y == outline.Bounds.Bottom)
            {
                // Only a horizontal edge lying on the outline's lowest line counts as the bottom;
                // every other edge, sloped or horizontal, is cut as a top member.
                if (buttedSill)
                {
                    // Butted sill: the threshold fits between the side members, less
                    // both frame faces and the threshold deduction.
                    var deduction = context.Profiles.Rule(
                        ProfileRuleKind.ThresholdDeduction, frame, threshold) ?? 0m;
                    // Example: a 1200 mm edge, 70 mm frame faces and a 10 mm deduction give a
                    // threshold of 1200 - 140 - 10 = 1050 mm.
                    edges.Add((1, BomElement.Threshold, MemberSides.Bottom, threshold,
                        len - 2m * frame.FaceWidthMm - deduction, 90m, 90m));
                }
                else
                {
                    // Without a threshold the bottom edge is an ordinary frame member mitred with
                    // its half-angles, read right to left.
                    edges.Add((1, threshold is null ? BomElement.Frame : BomElement.Threshold,
                        MemberSides.Bottom, threshold ?? frame,
                        len + 2m * weld, h1, h));
                }
            }
            else
            {
                edges.Add((0, BomElement.Frame, MemberSides.Top, frame,
                    len + 2m * weld, h, h1));
            }
        }

        // OrderBy is stable, so members with the same order keep their outline sequence.
        var ordered = edges.OrderBy(p => p.Order).ToList();
        foreach (var p in ordered)
            member(p.Element, p.Side, p.Profile, p.Length, p.Start, p.End);
    }

}
