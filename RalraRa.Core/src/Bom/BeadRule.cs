namespace RalraRa.Core.Bom;

using RalraRa.Core.Catalog;

using RalraRa.Core.Constructions;

/// <summary>The glazing beads of every pane. A curtain wall has no beads. Shaped panes are beaded
/// edge by edge, with mitres cut to the light's own angles.</summary>
public sealed class BeadRule : IBomRule
{
    /// <inheritdoc />
    public void Apply(BomContext context, BomBuilder builder)
    {
        // No fields means no panes, so the bill gets no beads and no missing-bead warning either.
        if (context.Fields.Count == 0)
        {
            return;
        }
        if (context.Geometry.CurtainWall is not null)
        {
            return;
        }
        // A mitred system cuts all four beads to the full light size at 45°; a butt-jointed one
        // cuts them square and the verticals fit between the horizontals.
        var mitred = context.System.BeadJoint == CutJoint.Mitre45;
        var angle = mitred ? 45m : 90m;
        // Panes without a bead profile are skipped, and one warning covers them all once every
        // field is done.
        var missing = false;
        foreach (var field in context.Fields)
        {
            var sash = field.Geometry.Sash?.Profile;
            foreach (var pane in field.Geometry.Panes)
            {
                var bead = context.Profiles.BeadFor(pane.Field);
                if (bead is null)
                {
                    missing = true;
                    continue;
                }
                if (pane.LightShape is { } light)
                {
                    ShapedBeads(context, builder, field, pane, light, bead, mitred);
                    continue;
                }
                var horizontal = pane.Light.Width;
                // For example, a 1000 mm light with 20 mm bead faces gives butt-jointed verticals
                // of 1000 - 2 × 20 = 960 mm.
                var vertical = pane.Light.Height - (mitred ? 0m : 2m * bead.FaceWidthMm);

                void Bead(MemberSides side, FieldEdge edge, decimal length)
                {
                    // With no bead rule for this edge the deduction is zero; otherwise both ends
                    // lose the rule's value.
                    var deduction = context.Profiles.BeadRule(edge.Profile, sash, bead)?.ValueMm ?? 0m;
                    builder.AddProfile(BomGroup.Beads, BomElement.Bead, field.Number, side, bead,
                        length - 2m * deduction, angle, angle, quantity: 1, paneNo: pane.Number);
                }

                Bead(MemberSides.Top, pane.Edges.Top, horizontal);
                Bead(MemberSides.Bottom, pane.Edges.Bottom, horizontal);
                Bead(MemberSides.Left, pane.Edges.Left, vertical);
                Bead(MemberSides.Right, pane.Edges.Right, vertical);
            }
        }
        if (missing)
        {
            builder.Warn("Bom_BeadProfileMissing");
        }
    }

    /// <summary>One bead per light edge at the light's own exact length, mitre-cut at every interior
    /// angle (a square junction keeps the rectangle rule when beads are not mitred). Each edge's bead
    /// is shortened at both ends by that edge's own bead rule.</summary>
    private static void ShapedBeads(
        BomContext context,
        BomBuilder builder,
        BomField field,
        PaneGeometry pane,
        PolygonMm light,
        Profile bead,
        bool mitre)
    {
        // The 0.001° tolerance catches corners that are square only up to rounding.
        bool Square(int point) => !mitre
            && light.InteriorAngleDeg(point) is > 89.999m and < 90.001m;

        // A mitre splits the corner in two, so a 135° corner is cut at 67.5°.
        decimal Angle(int point)
            => Square(point) ? 90m : ShapeMath.RoundAngle(light.InteriorAngleDeg(point) / 2m);

        var sash = field.Geometry.Sash?.Profile;
        for (var i = 0; i < light.Count; i++)
        {
            var from = light[i];
            var to = light[i + 1];
            var vertical = from.X == to.X;
            var raw = ShapeMath.RoundLength(light.EdgeLength(i));
            if (vertical)
            {
                // A square corner on an unmitred shape takes the rectangle rule, so the vertical
                // bead loses one bead face width for each such end.
                raw -= ((Square(i) ? 1 : 0) + (Square(i + 1) ? 1 : 0)) * bead.FaceWidthMm;
            }
            var cut0 = Angle(i);
            var cut1 = Angle(i + 1);
            var side = vertical
                ? (from.Y > to.Y ? MemberSides.Left : MemberSides.Right)
                : (from.Y == to.Y && from.X > to.X ? MemberSides.Bottom : MemberSides.Top);
            // The light is walked edge by edge, so bottom and left edges run backwards; swapping
            // keeps the cut angles in the same end order as rectangle beads.
            if (side is MemberSides.Bottom or MemberSides.Left)
            {
                (cut0, cut1) = (cut1, cut0);
            }
            // ShapeEdges is indexed like the light's edges, one entry per edge.
            var edge = pane.ShapeEdges[i];
            var deduction = context.Profiles.BeadRule(edge.Profile, sash, bead)?.ValueMm ?? 0m;
            builder.AddProfile(BomGroup.Beads, BomElement.Bead, field.Number, side, bead,
                raw - 2m * deduction, cut0, cut1, quantity: 1, paneNo: pane.Number);
        }
    }
}
