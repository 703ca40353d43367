using RalraRa.Core.Catalog;
using RalraRa.Core.Geometry;

namespace RalraRa.Core.Constructions;

/// <summary>
/// Derives every element's geometry from the outer size, the root's profiles and the
/// splits. The tree is walked once, from the outside in; each node receives the region
/// still available and trims it.
/// </summary>
public static class ConstructionCalculator
{
    public static ConstructionGeometry Calculate(
        Construction construction, ProfileSystem system, ConstructionProfiles profiles)
    {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(system);
        ArgumentNullException.ThrowIfNull(profiles);

        // A curtain wall follows its own rules and never reaches the frame walk below.
        if (construction.Type == ConstructionType.CurtainWall)
        {
            return CurtainWallCalculator.Calculate(construction, system, profiles);
        }

        if (construction.IsShaped)
        {
            return CalculateShaped(construction, system, profiles);
        }

        var outer = new RectMm(0m, 0m, construction.WidthMm, construction.HeightMm);
        decimal side = profiles.Frame.FaceWidthMm;
        Profile? floorRail = construction.HasThreshold ? profiles.Threshold : null;
        // With a threshold the bottom is inset by the threshold's face width instead of the
        // frame's. For example, a 70 mm frame and a 40 mm threshold leave a light 140 mm narrower
        // and 110 mm shorter than the outer size.
        decimal floor = floorRail?.FaceWidthMm ?? side;
        RectMm light = outer.Inflate(-side, -side, -side, -floor);

        var frame = new FieldEdge(FieldEdgeKind.Frame, profiles.Frame, false);
        var bottom = floorRail == null ? frame : new FieldEdge(FieldEdgeKind.Threshold, floorRail, false);

        var walker = new Walker(system, profiles);
        walker.Visit(construction.Root, light, new FieldEdges(frame, frame, frame, bottom));

        var geometry = new FrameGeometry(outer, light, profiles.Frame, floorRail);
        return new ConstructionGeometry(
            geometry, walker.Fields, walker.Dividers, walker.SashDividers);
    }

    /// <summary>
    /// The non-rectangular case: every region is a polygon pressed against the outer
    /// outline, and the tree is walked against it.
    /// </summary>
    private static ConstructionGeometry CalculateShaped(
        Construction construction, ProfileSystem system, ConstructionProfiles profiles)
    {
        Profile? floorRail = construction.HasThreshold ? profiles.Threshold : null;
        var frame = new FieldEdge(FieldEdgeKind.Frame, profiles.Frame, false);
        var bottom = floorRail == null ? frame : new FieldEdge(FieldEdgeKind.Threshold, floorRail, false);

        // Only an edge lying along the floor takes the threshold; every other edge is frame.
        PolygonMm outline = construction.Shape.Outline(construction.WidthMm, construction.HeightMm);
        var outlineEdges = Enumerable.Range(0, outline.Count)
            .Select(i => outline[i].Y == construction.HeightMm && outline[i + 1].Y == construction.HeightMm
                ? bottom : frame)
            .ToList();
        var taggedOutline = new TaggedPolygon<FieldEdge>(outline.Points, outlineEdges);
        // Each outline edge is moved inwards by its own profile's face width, so the floor edge
        // moves by the threshold width.
        TaggedPolygon<FieldEdge> taggedLight = taggedOutline.Offset(edge => edge.Profile.FaceWidthMm);

        var walker = new Walker(system, profiles);
        walker.Visit(construction.Root, taggedLight);

        var geometry = new FrameGeometry(outline.Bounds, taggedLight.Polygon.Bounds,
                profiles.Frame, floorRail)
        {
            OuterShape = outline,
            InnerShape = taggedLight.Polygon,
        };
        return new ConstructionGeometry(geometry, walker.Fields, walker.Dividers, walker.SashDividers);
    }

    /// <summary>
    /// The pane rounded to whole millimetres the way the system asks, kept centred on
    /// its unrounded size.
    /// </summary>
    internal static RectMm RoundGlass(RectMm glass, GlassRounding rounding)
    {
        if (rounding == GlassRounding.None)
        {
            return glass;
        }

        // Every rounding that is not None, Nearest or Down rounds up.
        decimal Round(decimal mm) => rounding switch
        {
            GlassRounding.Nearest => decimal.Round(mm, 0, MidpointRounding.AwayFromZero),
            GlassRounding.Down => decimal.Floor(mm),
            _ => decimal.Ceiling(mm),
        };

        decimal width = Round(glass.Width);
        decimal height = Round(glass.Height);

        // The sheet is set into the middle of its rebate.
        return new RectMm(
                glass.X + (glass.Width - width) / 2m,
                glass.Y + (glass.Height - height) / 2m,
                width, height);
    }

    /// <summary>
    /// A shaped pane rounded per axis: every point is measured from the corner of the
    /// bounds and the rounded outline is centred the way the rectangular one is.
    /// </summary>
    internal static PolygonMm RoundGlass(PolygonMm glass, GlassRounding rounding)
    {
        RectMm bounds = glass.Bounds;
        // Both the rounded width and height are centred, and points are then placed from the left
        // and up from the bottom. A point keeps its rounded distance from the corner, so the edges
        // stay in step with the rounded bounds.
        decimal left = bounds.X + (bounds.Width - RoundAxis(bounds.Width)) / 2m;
        decimal bottom = bounds.Bottom - (bounds.Height - RoundAxis(bounds.Height)) / 2m;

        decimal RoundAxis(decimal mm) => rounding switch
        {
            GlassRounding.None => ShapeMath.RoundLength(mm),
            GlassRounding.Nearest => decimal.Round(mm, 0, MidpointRounding.AwayFromZero),
            GlassRounding.Down => decimal.Floor(mm),
            _ => decimal.Ceiling(mm),
        };

        return new PolygonMm(glass.Points
                .Select(p => new PointMm(left + RoundAxis(p.X - bounds.X), bottom - RoundAxis(bounds.Bottom - p.Y)))
                .ToList());
    }

    /// <summary>
    /// The walker collects fields and dividers as it goes. It is built fresh for each calculation
    /// and read once the walk is done.
    /// </summary>
    private sealed class Walker
    {
        private readonly ProfileSystem m_system;
        private readonly ConstructionProfiles m_profiles;

        public Walker(ProfileSystem system, ConstructionProfiles profiles)
        {
            m_system = system;
            m_profiles = profiles;
            Fields = new List<FieldGeometry>();
            Dividers = new List<DividerGeometry>();
            SashDividers = new List<DividerGeometry>();
        }

        public List<FieldGeometry> Fields { get; }

        public List<DividerGeometry> Dividers { get; }

        // Dividers inside a sash, kept apart from the mullions and transoms of the frame.
        public List<DividerGeometry> SashDividers { get; }

        public void Visit(ConstructionNode node, RectMm region, FieldEdges edges)
        {
            switch (node)
            {
                case FieldNode field:
                    Fields.Add(CalculateField(field, region, edges));
                    break;

                case SplitNode split:
                    VisitSplit(split, region, edges);
                    break;

                default:
                    throw new NotSupportedException($"Unknown node type {node.GetType().Name}.");
            }
        }

        public void Visit(ConstructionNode node, TaggedPolygon<FieldEdge> shape)
        {
            // A light that is still a rectangle goes back to the rectangular path, so its dividers
            // and panes are cut by the same rules as in a plain frame.
            if (shape.Polygon.IsRectangle)
            {
                Visit(node, shape.Polygon.Bounds, SidesOf(shape));
                return;
            }

            switch (node)
            {
                case FieldNode field:
                    Fields.Add(CalculateShapedField(field, shape));
                    break;

                // A stulp is laid out on the bounds of the shape, so its leaves are walked as
                // rectangles even when the light around them is shaped.
                case SplitNode stulp when Construction.IsStulp(stulp):
                    VisitStulp(stulp, shape.Polygon.Bounds, SidesOf(shape));
                    break;

                case SplitNode split:
                    VisitShapedSplit(split, shape);
                    break;

                default:
                    throw new NotSupportedException($"Unknown node type {node.GetType().Name}.");
            }
        }

        private void VisitShapedSplit(SplitNode split, TaggedPolygon<FieldEdge> shape)
        {
            bool vertical = split.Orientation == SplitOrientation.Vertical;
            Profile divider = m_profiles.DividerFor(split);
            decimal half = divider.FaceWidthMm / 2m;
            RectMm bounds = shape.Polygon.Bounds;
            decimal axis = split.PositionMm;
            var (minAxis, maxAxis) = AxisRange(bounds, vertical, divider);

            // The light is cut at both faces of the divider; what lies between them is
            // the divider's own band.
            var dividerEdge = new FieldEdge(vertical ? FieldEdgeKind.Mullion : FieldEdgeKind.Transom, divider, false);
            TaggedPolygon<FieldEdge> first = shape.Clip(vertical, axis - half, false, dividerEdge);
            TaggedPolygon<FieldEdge> second = shape.Clip(vertical, axis + half, true, dividerEdge);
            // The band is what lies between the two faces: the part past the near face, then
            // clipped back at the far face.
            TaggedPolygon<FieldEdge> band = shape.Clip(vertical, axis - half, true, dividerEdge)
                    .Clip(vertical, axis + half, false, dividerEdge);

            (decimal at, FieldEdge edge, decimal angle, bool measured, bool ambiguous)? startEnd =
                    End(shape, vertical, axis, half, divider, true);
            (decimal at, FieldEdge edge, decimal angle, bool measured, bool ambiguous)? endEnd =
                    End(shape, vertical, axis, half, divider, false);

            // If either end never meets a wall, the length is zero instead of a partial figure.
            decimal length = startEnd == null || endEnd == null ? 0m : endEnd.Value.at - startEnd.Value.at;
            // Only a sloped end is rounded. Two square ends keep the exact difference between the
            // faces.
            if ((startEnd is { measured: true }) || endEnd is { measured: true })
            {
                length = ShapeMath.RoundLength(length);
            }

            // A band of two points or fewer has no area, so the whole bounds stand in for the
            // divider's face.
            Dividers.Add(new DividerGeometry(split, divider, band.Count > 2 ? band.Polygon.Bounds : bounds, bounds,
                    length, minAxis, maxAxis)
            {
                AxisMm = axis,
                StartButt = startEnd?.edge.Profile,
                EndButt = endEnd?.edge.Profile,
                AngleStartDeg = startEnd is { } s ? s.angle : 90m,
                AngleEndDeg = endEnd is { } e ? e.angle : 90m,
                // Only a band that is not a plain rectangle keeps its outline.
                FaceShape = band.Count > 2 && !band.Polygon.IsRectangle ? band.Polygon : null,
                EndsAtCorner = startEnd is { ambiguous: true } || endEnd is { ambiguous: true },
                // A horizontal divider cut at an angle against a sloped edge has no
                // verified rule behind it.
                IsSlopeEndUnverified = !vertical
                        && ((startEnd is { measured: true }) || (endEnd is { measured: true })),
            });

            // The children are visited after the divider is added, so a parent divider always
            // comes before the dividers inside its halves.
            Visit(split.First, first);
            Visit(split.Second, second);
        }

        /// <summary>
        /// Where one end of a divider meets the wall it crosses against a shaped light:
        /// where the divider's faces leave the light past the butt, the field's edge
        /// along there, the angle the end is cut at and whether it was measured. A square
        /// end carries no angle - it abuts the wall it meets.
        /// </summary>
        private (decimal at, FieldEdge edge, decimal angle, bool measured, bool ambiguous)? End(
            TaggedPolygon<FieldEdge> shape, bool vertical, decimal axis, decimal half, Profile divider,
            bool atStart)
        {
            (decimal band, int index)? first = Exit(shape, vertical, divider, axis - half, atStart);
            (decimal band, int index)? second = Exit(shape, vertical, divider, axis + half, atStart);
            if (first is null || second is null)
            {
                return null;
            }

            // Of the two faces, the one reaching further out decides the end.
            (decimal band, int index) end = atStart
                    ? (first.Value.band <= second.Value.band ? first.Value : second.Value)
                    : (first.Value.band >= second.Value.band ? first.Value : second.Value);

            // An end against a sloped edge is cut at that edge's angle; against an edge
            // along an axis it is square.
            PointMm wall = shape.Start(end.index);
            PointMm exit = shape.End(end.index);
            // An edge that runs along neither axis is sloped, and only a sloped edge gives a cut
            // angle.
            bool measured = wall.X != exit.X && wall.Y != exit.Y;
            decimal angle = measured
                    ? ShapeMath.RoundAngle(ShapeMath.AngleBetweenDeg(
                            exit.X - wall.X, exit.Y - wall.Y,
                            vertical ? 0m : 1m, vertical ? 1m : 0m))
                    : 90m;

            // The two faces leaving through edges that are not parallel means the end
            // lands in a corner.
            bool ambiguous = !Parallel(shape, first.Value.index, second.Value.index);
            return (end.band, shape.Tag(end.index), angle, measured, ambiguous);
        }

        /// <summary>
        /// Where a line along the divider at <paramref name="at"/> leaves the light towards
        /// one end, moved inwards by what the edge it leaves through takes off, and which
        /// edge that is. Null where the line never meets an edge facing that way.
        /// </summary>
        private (decimal band, int index)? Exit(
            TaggedPolygon<FieldEdge> shape, bool vertical, Profile divider, decimal at, bool atStart)
        {
            (decimal band, int index)? best = null;

            for (int i = 0; i < shape.Count; i++)
            {
                PointMm start = shape.Start(i);
                PointMm end = shape.End(i);
                (decimal normalX, decimal normalY) = shape.InwardNormal(i);
                // This is the component of the inward normal along the divider. At the start only
                // edges facing forward (positive) count, and at the end only edges facing back. A
                // zero component, an edge lying along the divider, is always skipped, so the
                // division below never divides by zero.
                decimal facing = vertical ? normalY : normalX;

                if (atStart ? facing <= 0m : facing >= 0m)
                {
                    continue;
                }

                decimal from = vertical ? start.X : start.Y;
                decimal to = vertical ? end.X : end.Y;

                // The edge must span the line's cross position. An edge that is flat across that
                // axis cannot be crossed by the line.
                if (from == to || at < Math.Min(from, to) || at > Math.Max(from, to))
                {
                    continue;
                }

                decimal fromAlong = vertical ? start.Y : start.X;
                decimal toAlong = vertical ? end.Y : end.X;
                // The crossing is interpolated along the edge. Dividing the deduction by the
                // normal component turns a deduction measured square to a sloped edge into a
                // distance along the divider. For example, a 10 mm deduction against an edge whose
                // normal component is 0.5 moves the end by 20 mm. The sign of the component moves
                // the end inwards at both ends.
                decimal band = fromAlong + (toAlong - fromAlong) * (at - from) / (to - from)
                        + EndDeduction(shape.Tag(i), vertical, divider) / facing;

                // At the start the crossing with the largest coordinate is kept, and at the end
                // the smallest one. On a tie the first edge found stays.
                if (best.HasValue && !(atStart ? band > best.Value.band : band < best.Value.band))
                {
                    continue;
                }

                best = (band, i);
            }

            return best;
        }

        private static bool Parallel(TaggedPolygon<FieldEdge> shape, int a, int b)
        {
            (decimal ax, decimal ay) = shape.InwardNormal(a);
            (decimal bx, decimal by) = shape.InwardNormal(b);
            // Normals built from decimal division rarely match exactly, so a small tolerance
            // decides parallel.
            const decimal Eps = 1e-6m;
            return Math.Abs(ax - bx) < Eps && Math.Abs(ay - by) < Eps;
        }

        private static FieldEdges SidesOf(TaggedPolygon<FieldEdge> shape)
        {
            // Each side takes the tag of the edge facing most nearly that way, the longer
            // edge on a tie.
            FieldEdge EdgeFacing(decimal x, decimal y) => Enumerable.Range(0, shape.Count)
                    .OrderByDescending(i => Math.Round(
                        shape.InwardNormal(i).Item1 * x + shape.InwardNormal(i).Item2 * y, 6))
                    .ThenByDescending(i => shape.Polygon.EdgeLength(i))
                    .Select(i => shape.Tag(i))
                    .First();

            // The order is left, top, right, bottom. The left side takes the edge whose inward
            // normal points most nearly to +X, and the top the one pointing most nearly to +Y.
            return new FieldEdges(EdgeFacing(1m, 0m), EdgeFacing(0m, 1m), EdgeFacing(-1m, 0m), EdgeFacing(0m, -1m));
        }

        private FieldGeometry CalculateShapedField(FieldNode field, TaggedPolygon<FieldEdge> shape)
        {
            RectMm bounds = shape.Polygon.Bounds;
            FieldEdges edges = SidesOf(shape);

            if (field.Fill.HasSash())
            {
                return CalculateShapedSash(field, shape, edges);
            }

            return new FieldGeometry(field, bounds, edges, null,
                    new List<PaneGeometry> { ShapedPane(field, shape, null, null) })
            {
                LightShape = shape.Polygon,
                ShapeEdges = shape.Tags,
            };
        }

        private FieldGeometry CalculateShapedSash(FieldNode field, TaggedPolygon<FieldEdge> light, FieldEdges edges)
        {
            Profile sashProfile = m_profiles.SashFor(field);
            var sashEdge = new FieldEdge(FieldEdgeKind.Sash, sashProfile, false);

            // The sash stands out past the light by each edge's overlap; its own light is
            // that outline less the sash's face.
            TaggedPolygon<FieldEdge> rebate = light.Offset(
                    edge => -Overlap(edge, sashProfile)).Retag(_ => sashEdge);
            TaggedPolygon<FieldEdge> visible = rebate.Offset(_ => sashProfile.FaceWidthMm);

            var sash = new SashGeometry(rebate.Polygon.Bounds, visible.Polygon.Bounds, sashProfile)
            {
                OuterShape = rebate.Polygon,
                LightShape = visible.Polygon,
            };

            var panes = new List<PaneGeometry>
            {
                ShapedPane(field, visible, sashProfile, null),
            };

            return new FieldGeometry(field, light.Polygon.Bounds, edges, sash, panes)
            {
                LightShape = light.Polygon,
                ShapeEdges = light.Tags,
            };
        }

        /// <summary>
        /// The glass of one light against a non-rectangular opening. `sash` is the
        /// profile it sits in, or null when the leaf has no sash of its own.
        /// </summary>
        private PaneGeometry ShapedPane(FieldNode field, TaggedPolygon<FieldEdge> light, Profile? sash,
                int? number)
        {
            // The glass is the light less each edge's glass deduction, rounded as the
            // system asks. An edge whose rule is missing deducts nothing and says so.
            PolygonMm glass = RoundGlass(light.Offset(
                    edge => m_profiles.GlassRule(edge.Profile, sash)?.ValueMm ?? 0m).Polygon, m_system.GlassRounding);

            var issues = RuleIssues(light.Tags, sash, m_profiles.BeadFor(field));
            // Every shaped pane carries this issue for as long as the system has not verified
            // shaped glass, even when all its edge rules are verified.
            if (!m_system.ShapedGlassVerified)
            {
                issues.Add(RuleIssue.ShapedGlass);
            }

            return new PaneGeometry(field, light.Polygon.Bounds, SidesOf(light),
                    glass.Bounds, number)
            {
                RuleIssues = issues,
                LightShape = light.Polygon,
                ShapeEdges = light.Tags,
                GlassShape = glass,
            };
        }

        private void VisitSplit(SplitNode split, RectMm region, FieldEdges edges)
        {
            if (Construction.IsStulp(split))
            {
                VisitStulp(split, region, edges);
                return;
            }

            bool vertical = split.Orientation == SplitOrientation.Vertical;
            Profile divider = m_profiles.DividerFor(split);

            // Each end of the divider is shortened by what it butts against.
            FieldEdge atFirst = vertical ? edges.Top : edges.Left;
            FieldEdge atSecond = vertical ? edges.Bottom : edges.Right;
            decimal length = (vertical ? region.Height : region.Width)
                    - EndDeduction(atFirst, vertical, divider) - EndDeduction(atSecond, vertical, divider);
            decimal axis = split.PositionMm;
            var (minAxis, maxAxis) = AxisRange(region, vertical, divider);

            var (bandRegion, firstRegion, secondRegion, firstEdges, secondEdges) =
                Divide(region, edges, vertical, axis, divider);

            Dividers.Add(new DividerGeometry(split, divider, bandRegion, region, length, minAxis, maxAxis)
            {
                AxisMm = axis,
                StartButt = atFirst.Profile,
                EndButt = atSecond.Profile,
            });

            Visit(split.First, firstRegion, firstEdges);
            Visit(split.Second, secondRegion, secondEdges);
        }

        private void VisitStulp(SplitNode split, RectMm region, FieldEdges edges)
        {
            Profile stulp = m_profiles.StulpFor(split);
            decimal axis = split.PositionMm;
            var (minAxis, maxAxis) = AxisRange(region, true, stulp);

            (RectMm centre, RectMm firstLeaf, RectMm secondLeaf, FieldEdges firstEdges, FieldEdges secondEdges) =
                    Divide(region, edges, true, axis, stulp);

            // Both leaves butt the stulp; the stulp itself goes in ahead of whatever
            // dividers their contents add.
            int stulpIndex = Dividers.Count;
            Visit(split.First, firstLeaf, edges with { Right = new FieldEdge(
                    FieldEdgeKind.FalseMullion, stulp, split.FirstIsPassive) });
            Visit(split.Second, secondLeaf, edges with { Left = new FieldEdge(
                    FieldEdgeKind.FalseMullion, stulp, !split.FirstIsPassive) });

            // The stulp runs along the passive leaf's sash where there is one, shortened
            // at both ends by the scheduled deduction; otherwise it spans the opening.
            (ConstructionNode passive, ConstructionNode active) = split.FirstIsPassive
                    ? (split.First, split.Second) : (split.Second, split.First);
            RectMm running = centre;
            decimal run = region.Height;
            bool measured = false;
            // This must run after both leaves are visited, because the sash is looked up among the
            // fields already produced. A passive leaf that is not a single field finds no sash and
            // leaves the stulp spanning the whole region.
            SashGeometry? sash = SashOf(passive);
            if (sash is not null)
            {
                running = running with { Y = sash.Outer.Y, Height = sash.Outer.Height };
                // The deduction is taken off both ends. For example, a sash outer height of 1400
                // with a 15 mm deduction gives a run of 1370. A missing rule deducts nothing.
                run = sash.Outer.Height - 2m * (m_profiles.Rule(
                        ProfileRuleKind.StulpDeduction, stulp, sash.Profile) ?? 0m);

                // Measured only when every rule the run and both overlaps rest on is verified.
                measured = m_profiles.IsVerified(ProfileRuleKind.StulpDeduction, stulp, sash.Profile)
                        && (m_profiles.IsVerified(ProfileRuleKind.StulpPassiveOverlap, stulp, sash.Profile)
                            || (m_profiles.Rule(ProfileRuleKind.StulpPassiveOverlap, stulp, sash.Profile) is null
                                && m_profiles.IsVerified(ProfileRuleKind.StulpOverlap, stulp, sash.Profile)))
                        && SashOf(active) is { } activeSash
                        && m_profiles.IsVerified(ProfileRuleKind.StulpOverlap, stulp, activeSash.Profile);
            }

            Dividers.Insert(stulpIndex, new DividerGeometry(split, stulp, running, region,
                    run, minAxis, maxAxis)
            {
                AxisMm = axis,
                IsStulp = true,
                IsUnverified = !measured,
            });
        }

        private SashGeometry? SashOf(ConstructionNode node)
        {
            // Fields are matched by node id. The first match wins, and a field without a sash
            // gives null.
            return Fields.FirstOrDefault(f => f.Field.Id == node.Id)?.Sash;
        }

        /// <summary>
        /// How far a divider's axis may move: each field beside it keeps the system's
        /// minimum size.
        /// </summary>
        private (decimal min, decimal max) AxisRange(
                RectMm region, bool vertical, Profile profile)
        {
            // Each side keeps the minimum field size plus half the divider's face. For example, a
            // 100 mm minimum and an 80 mm face put the axis at least 140 mm from each edge of the
            // region.
            decimal margin = m_system.MinFieldSizeMm + profile.FaceWidthMm / 2m;
            return vertical
                    ? (region.X + margin, region.Right - margin)
                    : (region.Y + margin, region.Bottom - margin);
        }

        private static (RectMm band, RectMm first, RectMm second, FieldEdges firstEdges, FieldEdges secondEdges)
            Divide(RectMm region, FieldEdges edges, bool vertical, decimal axis, Profile divider)
        {
            decimal half = divider.FaceWidthMm / 2m;
            var kind = vertical ? FieldEdgeKind.Mullion : FieldEdgeKind.Transom;
            var divide = new FieldEdge(kind, divider, false);

            if (vertical)
            {
                var band = RectMm.FromEdges(axis - half, region.Y, axis + half, region.Bottom);
                var left = RectMm.FromEdges(region.X, region.Y, axis - half, region.Bottom);
                var right = RectMm.FromEdges(axis + half, region.Y, region.Right, region.Bottom);

                return (
                        band,
                        left,
                        right,
                        edges with { Right = divide },
                        edges with { Left = divide });
            }

            // In the horizontal case the region above the axis (smaller Y) comes first and is
            // closed at the bottom by the transom. The region below is closed at the top.
            var transomBand = RectMm.FromEdges(region.X, axis - half, region.Right, axis + half);
            var above = RectMm.FromEdges(region.X, region.Y, region.Right, axis - half);
            var below = RectMm.FromEdges(region.X, axis + half, region.Right, region.Bottom);

            return (
                    transomBand,
                    above,
                    below,
                    edges with { Bottom = divide },
                    edges with { Top = divide });
        }

        private FieldGeometry CalculateField(FieldNode field, RectMm light, FieldEdges edges)
        {
            if (!field.Fill.HasSash())
            {
                return new FieldGeometry(field, light, edges, null,
                        new List<PaneGeometry> { Pane(field, light, edges, null, null) });
            }

            Profile sashProfile = m_profiles.SashFor(field);

            RectMm rebate = light.Inflate(
                Overlap(edges.Left, sashProfile),
                Overlap(edges.Top, sashProfile),
                Overlap(edges.Right, sashProfile),
                Overlap(edges.Bottom, sashProfile));

            // The sash light is the rebate less the sash face on all four sides.
            var sash = new SashGeometry(rebate, rebate.Inflate(-sashProfile.FaceWidthMm), sashProfile);
            var sashEdge = new FieldEdge(FieldEdgeKind.Sash, sashProfile, false);
            var panes = new List<PaneGeometry>();
            // A sash with no inner tree holds the field itself as its single pane.
            ConstructionNode filling = (ConstructionNode?)field.Inner ?? field;

            VisitSash(filling, sash.Light,
                    new FieldEdges(sashEdge, sashEdge, sashEdge, sashEdge), field, sash, panes);

            return new FieldGeometry(field, light, edges, sash, panes);
        }

        /// <summary>
        /// The dividers inside a sash, walked against the sash's light; every field
        /// under them becomes one of the sash's panes.
        /// </summary>
        private void VisitSash(
                ConstructionNode node, RectMm region, FieldEdges edges,
                FieldNode owner, SashGeometry sash, List<PaneGeometry> panes)
        {
            if (node is not SplitNode split)
            {
                // Panes are numbered only when the sash is divided. The numbers run 1, 2, … in
                // depth-first order, first child before second.
                panes.Add(Pane(
                        (FieldNode) node, region, edges, sash.Profile,
                        owner.Inner != null ? panes.Count + 1 : null));

                return;
            }

            bool vertical = split.Orientation == SplitOrientation.Vertical;

            // Positions inside a sash are measured from the sash's outer left edge, or up from its
            // outer bottom edge. For example, with the bottom at 1200, position 300 is axis 900.
            decimal ToAxis(decimal position) => vertical
                    ? sash.Outer.X + position
                    : sash.Outer.Bottom - position;

            decimal ToPosition(decimal axisMm) => vertical
                    ? axisMm - sash.Outer.X
                    : sash.Outer.Bottom - axisMm;

            Profile divider = m_profiles.DividerFor(split);

            // Each end of the divider is shortened by what it butts against.
            FieldEdge end1 = vertical ? edges.Top : edges.Left;
            FieldEdge end2 = vertical ? edges.Bottom : edges.Right;

            // Inside a sash, a missing rule stays null so that it can be flagged on the divider,
            // rather than silently deducting zero.
            decimal? atFirst = SashEndDeduction(end1, vertical, divider, sash.Profile);
            decimal? atSecond = SashEndDeduction(end2, vertical, divider, sash.Profile);

            decimal length = (vertical ? region.Height : region.Width)
                    - (atFirst ?? 0m) - (atSecond ?? 0m);

            decimal axis = ToAxis(split.PositionMm);
            var (minAxis, maxAxis) = AxisRange(region, vertical, divider);
            decimal minPosition;
            decimal maxPosition;

            if (vertical)
            {
                minPosition = ToPosition(minAxis);
                maxPosition = ToPosition(maxAxis);
            }
            else
            {
                // For a horizontal divider the position grows as the axis falls, so the smaller
                // position comes from the larger axis.
                minPosition = ToPosition(maxAxis);
                maxPosition = ToPosition(minAxis);
            }

            var (bandRegion, firstRegion, secondRegion, firstEdges, secondEdges) =
                    Divide(region, edges, vertical, axis, divider);

            SashDividers.Add(new DividerGeometry(split, divider, bandRegion, region, length,
                    minPosition, maxPosition)
            {
                AxisMm = axis,
                SashField = owner,
                Sash = sash,
                StartButt = end1.Profile,
                EndButt = end2.Profile,
                IsRuleMissing = atFirst is null || atSecond is null,
            });

            VisitSash(split.First, firstRegion, firstEdges, owner, sash, panes);
            VisitSash(split.Second, secondRegion, secondEdges, owner, sash, panes);
        }

        /// <summary>
        /// What one end of a divider is shortened by against the profile it butts: a
        /// mullion's deduction for a vertical, a transom's for a horizontal one falling
        /// back to the mullion's.
        /// </summary>
        private decimal? DividerRule(Profile butting, bool vertical, Profile divider)
        {
            // A horizontal divider with no transom rule uses the mullion rule for the same pair. A
            // vertical one has no fallback.
            return vertical
                    ? m_profiles.Rule(ProfileRuleKind.MullionDeduction, butting, divider)
                    : m_profiles.Rule(ProfileRuleKind.TransomDeduction, butting, divider)
                            ?? m_profiles.Rule(ProfileRuleKind.MullionDeduction, butting, divider);
        }

        /// <summary>
        /// What one end of a divider inside a sash is shortened by: the rule read on the
        /// butting profile, else on the sash. Null where neither has one.
        /// </summary>
        private decimal? SashEndDeduction(FieldEdge end, bool vertical, Profile divider, Profile sash)
        {
            return DividerRule(end.Profile, vertical, divider)
                    ?? DividerRule(sash, vertical, divider);
        }

        private decimal EndDeduction(FieldEdge end, bool vertical, Profile divider)
        {
            // Outside a sash, the frame's rule stands in for the butting profile's, and after that
            // no deduction at all.
            return DividerRule(end.Profile, vertical, divider)
                    ?? DividerRule(m_profiles.Frame, vertical, divider) ?? 0m;
        }

        private PaneGeometry Pane(FieldNode field, RectMm light, FieldEdges edges, Profile? sash,
                int? number)
        {
            // The glass is the light less each edge's glass deduction.
            decimal Deduction(FieldEdge edge) =>
                    m_profiles.GlassRule(edge.Profile, sash)?.ValueMm ?? 0m;

            RectMm glass = light.Inflate(
                -Deduction(edges.Left), -Deduction(edges.Top),
                -Deduction(edges.Right), -Deduction(edges.Bottom));

            // Rounding keeps the pane centred. The rebate is the same on both sides.
            glass = RoundGlass(glass, m_system.GlassRounding);

            var issues = RuleIssues(new[] { edges.Left, edges.Top, edges.Right, edges.Bottom }, sash,
                    m_profiles.BeadFor(field));

            return new PaneGeometry(field, light, edges, glass, number) { RuleIssues = issues };
        }

        /// <summary>
        /// Distinct problems, in order of first appearance - three edges behind one
        /// frame section say so once. The bead rule is read by the holder it sits on
        /// and the sash under it: the same pair behind a different bead is another
        /// problem and another report.
        /// </summary>
        private List<RuleIssue> RuleIssues(
                IEnumerable<FieldEdge> edges, Profile? sash, Profile? paneBead)
        {
            var issues = new List<RuleIssue>();

            void Add(ProfileRule? rule, Profile holder, Profile? bead)
            {
                if (rule is { IsVerified: true })
                {
                    return;
                }

                // The report names the profile the rule was recorded for when that profile is in
                // the system. Otherwise it names the holding edge.
                Profile reported = rule is null
                        ? holder
                        : m_system.Profiles.FirstOrDefault(p => p.Id == rule.FrameProfileId) ?? holder;

                var issue = new RuleIssue(reported.Code, bead?.Code, rule is null);

                // The duplicate check relies on the issue's equality, so one section behind three
                // edges is reported once.
                if (!issues.Contains(issue))
                {
                    issues.Add(issue);
                }
            }

            foreach (FieldEdge edge in edges)
            {
                Add(m_profiles.GlassRule(edge.Profile, sash), edge.Profile, null);

                if (paneBead is not null)
                {
                    Add(m_profiles.BeadRule(edge.Profile, sash, paneBead), edge.Profile, paneBead);
                }
            }

            return issues;
        }

        /// <summary>
        /// How far a sash stands out past the light on one edge.
        /// </summary>
        private decimal Overlap(FieldEdge edge, Profile sash)
        {
            // Against a stulp the overlap is the stulp's own, the passive one where the
            // leaf is passive.
            if (edge.Kind == FieldEdgeKind.FalseMullion)
            {
                ProfileRuleKind kind = edge.IsPassive
                        ? ProfileRuleKind.StulpPassiveOverlap
                        : ProfileRuleKind.StulpOverlap;

                // If the passive overlap is missing, the plain stulp overlap is used, and after
                // that the stulp's default. A stulp edge therefore always yields a value.
                return m_profiles.Rule(kind, edge.Profile, sash)
                        ?? m_profiles.Rule(ProfileRuleKind.StulpOverlap, edge.Profile, sash)
                        ?? StulpDefaults.OverlapMm(edge.Profile);
            }

            // The frame's overlap stands in for a butting profile without one. The fallback is
            // zero, which makes the sash flush with the light.
            return m_profiles.Rule(ProfileRuleKind.SashOverlap, edge.Profile, sash)
                    ?? m_profiles.Rule(ProfileRuleKind.SashOverlap, m_profiles.Frame, sash) ?? 0m;
        }
    }
}
