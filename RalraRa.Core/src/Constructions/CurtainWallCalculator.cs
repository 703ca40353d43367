/*
 * Builds a curtain wall's geometry from its layout tree. Calculate creates a one-use calculator,
 * and Run walks the tree once, collecting fields, dividers, mullions, transoms and axis-rule
 * issues into instance lists. Run adds the left frame mullion, walks the columns, then adds the
 * right frame mullion. Vertical splits at the top of the tree become full-height mullions, and
 * each remaining column gets a top transom, its inner layout and a bottom transom. Member lengths
 * are axis lengths minus AxisDeduction rule values looked up by Value, which also records missing
 * or unverified rules. After the walk, mullions are numbered by X and transoms by column, then by
 * SortY.
 */
using RalraRa.Core.Catalog;
using RalraRa.Core.Geometry;

namespace RalraRa.Core.Constructions;

/// <summary>
/// A curtain wall's geometry (<c>docs/curtain-wall.md</c>) resolved from the layout.
/// The grid lies on the axes: mullions run full height, transoms run between them column by column,
/// and under a ventilation sash the sash frame too sits on its axes.
/// </summary>
internal sealed class CurtainWallCalculator
{
    private readonly List<FieldGeometry> _fields = [];
    private readonly List<DividerGeometry> _dividers = [];
    /// <summary>
    /// Each mullion with its face X, used for left-to-right numbering; SortY is always zero here.
    /// </summary>
    private readonly List<(CurtainMember Mullion, decimal X, decimal SortY)> _mullions = [];
    /// <summary>
    /// Each transom with the column counter at the time it was added and the Y that orders it
    /// within its column.
    /// </summary>
    private readonly List<(CurtainMember Transom, int Column, decimal SortY)> _transoms = [];
    /// <summary>
    /// Axis-deduction issues, kept once each; glass rule issues go on each pane instead.
    /// </summary>
    private readonly List<AxisRuleIssue> _issues = [];
    private Construction _construction;
    private ProfileSystem _system;
    private ConstructionProfiles _profiles;
    /// <summary>
    /// Incremented once per column before that column's transoms are added, so the first column is
    /// 1.
    /// </summary>
    private int _column;

    public CurtainWallCalculator(Construction construction, ProfileSystem system, ConstructionProfiles profiles)
    {
        _construction = construction;
        _system = system;
        _profiles = profiles;
    }

    /// <summary>
    /// Each getter throws on access if its profile was not resolved; Run reads Transom before
    /// collecting anything, so a missing transom profile fails early.
    /// </summary>
    private Profile Cap => _profiles.Cap ?? throw new InvalidOperationException("Cap profile was not resolved.");
    private Profile Plate => _profiles.PressurePlate ?? throw new InvalidOperationException("Pressure plate profile was not resolved.");
    private Profile Transom => _profiles.Transom ?? throw new InvalidOperationException("Transom profile was not resolved.");

    /// <summary>Resolves a curtain-wall construction's geometry (<c>docs/curtain-wall.md</c>).</summary>
    public static ConstructionGeometry Calculate(Construction construction, ProfileSystem system, ConstructionProfiles profiles)
    {
        return new CurtainWallCalculator(construction, system, profiles).Run();
    }

    private ConstructionGeometry Run()
    {
        var frame = _profiles.Frame;
        var outer = new RectMm(0, 0, _construction.WidthMm, _construction.HeightMm);
        // The pane area shrinks by the frame face at left and right and by the transom face at top
        // and bottom, e.g. a 3000 x 2000 wall with 50 mm frame and 60 mm transom gives a pane from
        // (50, 60) to (2950, 1940).
        var pane = outer.Inflate(-frame.FaceWidthMm, -Transom.FaceWidthMm, -frame.FaceWidthMm, -Transom.FaceWidthMm);
        var left = new RectMm(0, 0, frame.FaceWidthMm, outer.Height);
        var right = RectMm.FromEdges(outer.Right - frame.FaceWidthMm, 0, outer.Right, outer.Height);
        AddMullion(frame, left, null);
        var mullionEdge = new FieldEdge(FieldEdgeKind.Mullion, frame, false);
        var transomEdge = new FieldEdge(FieldEdgeKind.Transom, Transom, false);
        // Outer fields start with the frame as side edges and the transom as top and bottom edges;
        // splits replace these side by side as the walk descends.
        VisitColumns(_construction.Root, pane, new FieldEdges(mullionEdge, transomEdge, mullionEdge, transomEdge));
        AddMullion(frame, right, null);

        // Numbers are 1-based, given after sorting through with-expression copies.
        var mullions = _mullions.OrderBy(m => m.X).Select((m, i) => m.Mullion with { Number = i + 1 });
        // Transoms are numbered column by column, top to bottom, because SortY is the region's
        // top, a split position or the region's bottom.
        var transoms = _transoms.OrderBy(t => t.Column).ThenBy(t => t.SortY).Select((t, i) => t.Transom with { Number = i + 1 });
        var grid = mullions.Concat(transoms).ToList();
        return new ConstructionGeometry(new FrameGeometry(outer, pane, frame), _fields, _dividers,
            Array.Empty<DividerGeometry>(), new CurtainWallGeometry(grid, _issues));
    }

    private void VisitColumns(ConstructionNode node, RectMm region, FieldEdges edges)
    {
        // Only vertical splits reached through other vertical splits from the root become
        // full-height mullions; the first horizontal split or field starts a column.
        if (node is SplitNode split && split.Orientation == SplitOrientation.Vertical)
        {
            // A vertical divider is a mullion: full height, spanning into the transom rebates under it.
            var divider = _profiles.DividerFor(split);
            var half = divider.FaceWidthMm / 2;
            var x = split.PositionMm;
            // The mullion face spans the whole construction height, not just the region, e.g. a
            // split at 1500 with a 50 mm divider gives a face from 1475 to 1525.
            var face = RectMm.FromEdges(x - half, 0, x + half, _construction.HeightMm);
            var (start, end) = AxisRange(region.X, region.Right, divider);
            var mullion = AddMullion(divider, face, split);
            _dividers.Add(new DividerGeometry(split, divider, face, region, mullion.LengthMm, start, end) { AxisMm = x });
            var edge = new FieldEdge(FieldEdgeKind.Mullion, divider, false);
            // Child regions exclude the mullion face, and the divider becomes the first child's
            // right edge and the second child's left edge.
            VisitColumns(split.First, RectMm.FromEdges(region.X, region.Y, x - half, region.Bottom), edges with { Right = edge });
            VisitColumns(split.Second, RectMm.FromEdges(x + half, region.Y, region.Right, region.Bottom), edges with { Left = edge });
            return;
        }

        _column++;
        // Top and bottom transoms span the column width at the construction's top and bottom;
        // their sort keys, region.Y and region.Bottom, bracket the inner transoms.
        AddTransom(Transom, RectMm.FromEdges(region.X, 0, region.Right, Transom.FaceWidthMm), region.Y, edges, null);
        VisitColumn(node, region, edges);
        AddTransom(Transom, RectMm.FromEdges(region.X, _construction.HeightMm - Transom.FaceWidthMm, region.Right, _construction.HeightMm),
            region.Bottom, edges, null);
    }

    private void VisitColumn(ConstructionNode node, RectMm region, FieldEdges edges)
    {
        if (node is FieldNode field)
        {
            _fields.Add(Field(field, region, edges));
            return;
        }

        // Any node that is not a field must be a split here, otherwise the cast throws.
        var split = (SplitNode)node;
        bool vertical = split.Orientation == SplitOrientation.Vertical;
        var divider = _profiles.DividerFor(split);
        var half = divider.FaceWidthMm / 2;
        var kind = vertical ? FieldEdgeKind.Mullion : FieldEdgeKind.Transom;
        if (vertical)
        {
            // A vertical divider inside a column spans only the column's region.
            var position = split.PositionMm;
            // An inner vertical divider spans only the region height and is recorded as a divider
            // with that height as its length, not as a mullion.
            var face = RectMm.FromEdges(position - half, region.Y, position + half, region.Bottom);
            var (start, end) = AxisRange(region.X, region.Right, divider);
            _dividers.Add(new DividerGeometry(split, divider, face, region, region.Height, start, end) { AxisMm = position });
            var edge = new FieldEdge(kind, divider, false);
            VisitColumn(split.First, RectMm.FromEdges(region.X, region.Y, position - half, region.Bottom), edges with { Right = edge });
            VisitColumn(split.Second, RectMm.FromEdges(position + half, region.Y, region.Right, region.Bottom), edges with { Left = edge });
        }
        else
        {
            var position = split.PositionMm;
            var face = RectMm.FromEdges(region.X, position - half, region.Right, position + half);
            var (start, end) = AxisRange(region.Y, region.Bottom, divider);
            // Inner horizontal splits are grid transoms, butting the current left and right edge
            // profiles, and the divider takes the transom's computed length.
            var transom = AddTransom(divider, face, position, edges, split);
            _dividers.Add(new DividerGeometry(split, divider, face, region, transom.LengthMm, start, end)
            {
                AxisMm = position, StartButt = edges.Left.Profile, EndButt = edges.Right.Profile
            });
            VisitColumn(split.First, RectMm.FromEdges(region.X, region.Y, region.Right, position - half),
                edges with { Bottom = new FieldEdge(kind, divider, false) });
            VisitColumn(split.Second, RectMm.FromEdges(region.X, position + half, region.Right, region.Bottom),
                edges with { Top = new FieldEdge(kind, divider, false) });
        }
    }

    /// <summary>A vertical mullion: the axis where the transom rebates sit and the ends where the frame has its own.</summary>
    private CurtainMember AddMullion(Profile profile, RectMm face, SplitNode? split)
    {
        var trimTarget = Transom;
        // Axis length runs from the top transom's axis to the bottom one's, e.g. height 2000 with
        // a 60 mm transom gives 1940.
        var axisLength = _construction.HeightMm - trimTarget.FaceWidthMm;
        // Each part (member, cap, pressure plate) subtracts the transom-to-part axis deduction
        // once for the whole member.
        decimal Length(Profile target) => axisLength - Value(trimTarget, target);
        var mullion = new CurtainMember(SplitOrientation.Vertical, 0, profile, face, axisLength, Length(profile),
            new CurtainCover(Cap, Length(Cap)), new CurtainCover(Plate, Length(Plate))) { Split = split };
        _mullions.Add((mullion, face.X, 0));
        return mullion;
    }

    /// <summary>A horizontal transom line; its inner faces follow the butting dividers on either side.</summary>
    private CurtainMember AddTransom(Profile profile, RectMm face, decimal sortY, FieldEdges edges, SplitNode? split)
    {
        var start = edges.Left.Profile;
        var end = edges.Right.Profile;
        // Axis length runs between the butting profiles' axes, e.g. a 1400 mm face between 50 mm
        // and 60 mm profiles gives 1455.
        var axisLength = face.Width + start.FaceWidthMm / 2 + end.FaceWidthMm / 2;
        // Half of each butting profile's deduction comes off at its own end.
        decimal Length(Profile target) => axisLength - Value(start, target) / 2 - Value(end, target) / 2;
        var transom = new CurtainMember(SplitOrientation.Horizontal, 0, profile, face, axisLength, Length(profile),
            new CurtainCover(Cap, Length(Cap)), new CurtainCover(Plate, Length(Plate)))
        { Split = split, StartButt = start, EndButt = end, Column = _column };
        _transoms.Add((transom, _column, sortY));
        return transom;
    }

    private FieldGeometry Field(FieldNode field, RectMm light, FieldEdges edges)
    {
        // Glass on the axes: under a sash field the vent frame and the sash sit back from the axes by
        // their axis deductions, else the pane lies directly under the edges.
        var axes = light.Inflate(
            edges.Left.Profile.FaceWidthMm / 2, edges.Top.Profile.FaceWidthMm / 2,
            edges.Right.Profile.FaceWidthMm / 2, edges.Bottom.Profile.FaceWidthMm / 2);
        if (!field.Fill.HasSash())
            return new FieldGeometry(field, light, edges, null, [Pane(field, light, edges, axes)]) { Axes = axes };

        var frame = _profiles.VentFrame ?? throw new InvalidOperationException("Vent frame profile was not resolved.");
        var sashProfile = _profiles.SashFor(field);
        // The vent frame sits back from each axis by half the deduction between that edge's
        // profile and the vent frame.
        var fixedFrame = axes.Inflate(-Value(edges.Left.Profile, frame) / 2, -Value(edges.Top.Profile, frame) / 2,
            -Value(edges.Right.Profile, frame) / 2, -Value(edges.Bottom.Profile, frame) / 2);
        // The sash outline is measured from the field axes, not the vent frame, shrunk on all
        // sides by half the vent-frame-to-sash deduction; its light is that outline less the sash
        // face width.
        var sashPane = axes.Inflate(-Value(frame, sashProfile) / 2);
        var sash = new SashGeometry(sashPane, sashPane.Inflate(-sashProfile.FaceWidthMm), sashProfile);

        var sunk = new FieldEdge(FieldEdgeKind.Sash, sashProfile, false);
        // The pane under a sash uses the sash profile on all four edges and the sash outline as
        // its axes.
        var pane = Pane(field, sash.Light, new FieldEdges(sunk, sunk, sunk, sunk), sashPane);
        return new FieldGeometry(field, light, edges, sash, [pane]) { Axes = axes, VentFrame = new SashGeometry(fixedFrame, fixedFrame.Inflate(-frame.FaceWidthMm), frame) };
    }

    private PaneGeometry Pane(FieldNode field, RectMm light, FieldEdges edges, RectMm axes)
    {
        var issues = new List<RuleIssue>();
        // Glass rules are matched by the edge profile alone; rules that name a target profile are
        // ignored.
        ProfileRule? Rule(ProfileRuleKind kind, FieldEdge edge) => _system.Rules.FirstOrDefault(r =>
            r.Kind == kind && r.FrameProfileId == edge.Profile.Id && !r.TargetProfileId.HasValue);
        decimal Reduction(ProfileRuleKind kind, FieldEdge edge)
        {
            var rule = Rule(kind, edge);
            // A missing or unverified rule records an issue once per profile, and a missing one
            // counts as zero.
            var issue = rule is { IsVerified: true } ? null : new RuleIssue(edge.Profile.Code, null, rule is null);
            if (issue is not null && !issues.Contains(issue))
                issues.Add(issue);
            // Half the value per side, e.g. a 30 mm deduction shrinks each side by 15 mm.
            return (rule?.ValueMm ?? 0) / 2;
        }
        RectMm Inset(ProfileRuleKind kind) => ConstructionCalculator.RoundGlass(axes.Inflate(
            -Reduction(kind, edges.Left), -Reduction(kind, edges.Top),
            -Reduction(kind, edges.Right), -Reduction(kind, edges.Bottom)), _system.GlassRounding);

        var outer = Inset(ProfileRuleKind.AxisGlassDeduction);
        var allEdges = new[] { edges.Left, edges.Top, edges.Right, edges.Bottom };
        // Inner glass is computed when any edge has an inner-deduction rule, verified or not;
        // edges without one then add zero and an issue.
        bool hasInner = allEdges.Any(e => Rule(ProfileRuleKind.AxisGlassInnerDeduction, e) is not null);
        return new PaneGeometry(field, light, edges, outer, null)
        {
            InnerGlass = hasInner ? Inset(ProfileRuleKind.AxisGlassInnerDeduction) : null,
            RuleIssues = issues
        };
    }

    private decimal Value(Profile frame, Profile target)
    {
        var rule = _system.Rules.FirstOrDefault(r => r.Kind == ProfileRuleKind.AxisDeduction
            && r.FrameProfileId == frame.Id && r.TargetProfileId == target.Id);
        // A missing or unverified rule adds one issue per frame and target pair; Contains keeps
        // equal issues from being added twice.
        if (rule is not { IsVerified: true })
        {
            var issue = new AxisRuleIssue(frame.Code, target.Code, rule is null);
            if (!_issues.Contains(issue))
                _issues.Add(issue);
        }
        return rule?.ValueMm ?? 0;
    }

    /// <summary>A partition's layout range along its wall, kept off a field's edge profiles.</summary>
    private (decimal Start, decimal End) AxisRange(decimal start, decimal end, Profile profile)
    {
        // Keeps the minimum field size plus half the divider face from each end, e.g. a 0..1500
        // range with 300 mm minimum and 50 mm divider gives 325..1175.
        var clearance = _system.MinFieldSizeMm + profile.FaceWidthMm / 2;
        return (start + clearance, end - clearance);
    }
}
