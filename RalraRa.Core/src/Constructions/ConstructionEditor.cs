using RalraRa.Core.Catalog;
using RalraRa.Core.Geometry;

namespace RalraRa.Core.Constructions;

/// <summary>
/// Edits to a construction's divisions and fills.
/// </summary>
public static class ConstructionEditor
{
    /// <summary>
    /// Splits a field into two siblings. A pane inside a sash is divided within the sash,
    /// any other field in place.
    /// </summary>
    /// <remarks>
    /// In a curtain wall a vertical split divides the whole column the field stands in.
    /// </remarks>
    public static SplitNode SplitField(
        Construction construction, ConstructionGeometry geometry, Guid fieldId, SplitOrientation orientation)
    {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(geometry);

        if (construction.Find(fieldId) is not FieldNode target)
        {
            throw new ArgumentException($"Field {fieldId} not found.", nameof(fieldId));
        }

        if (construction.FindSashOwner(fieldId) is { } sash)
        {
            return SplitPane(construction, geometry, sash, target, orientation);
        }

        // A curtain-wall bay is divided as a whole column, so the new mullion runs its full height.
        if (construction.Type == ConstructionType.CurtainWall && orientation == SplitOrientation.Vertical)
        {
            return SplitColumn(construction, geometry, target);
        }

        // From here on the field is neither inside a sash nor a curtain-wall column, so it is
        // divided where it stands.
        var field = geometry.Field(fieldId)
                    ?? throw new ArgumentException($"No geometry for field {fieldId}.", nameof(fieldId));
        // The position is the middle of the field's light in absolute mm, rounded to 0.1; a light
        // at X 100 with width 801 gives 500.5.
        var centre = orientation == SplitOrientation.Vertical
            ? field.Light.X + field.Light.Width / 2m
            : field.Light.Y + field.Light.Height / 2m;

        var output = new SplitNode
        {
            Orientation = orientation,
            PositionMm = Math.Round(centre, 1, MidpointRounding.AwayFromZero),
            First = target,
            Second = target.CopyAsNew()
        };
        Replace(construction, target, output);
        return output;
    }

    /// <summary>Replaces the column of panes behind a curtain-wall field with two columns.</summary>
    private static SplitNode SplitColumn(Construction construction, ConstructionGeometry geometry, FieldNode field)
    {
        // The whole column: the field together with every horizontal split above it in the tree.
        ConstructionNode root = field;
        // Climbs only through horizontal parents, so the column stops at the first vertical split
        // or the root.
        while (construction.FindParent(root.Id) is
               { Orientation: SplitOrientation.Horizontal } above)
        {
            root = above;
        }

        // The new mullion goes through the middle of the clicked field's light, not of the whole
        // column.
        var light = (geometry.Field(field.Id)
                     ?? throw new ArgumentException($"No geometry for field {field.Id}.", nameof(field))).Light;
        var split = new SplitNode
        {
            Orientation = SplitOrientation.Vertical,
            PositionMm = Math.Round(light.X + light.Width / 2m, 1, MidpointRounding.AwayFromZero),
            First = root,
            Second = CopyAsNew(root)
        };
        Replace(construction, root, split);
        return split;
    }

    /// <summary>A new node of the same shape and divisions.</summary>
    private static ConstructionNode CopyAsNew(ConstructionNode node) => node switch
    {
        FieldNode field => field.CopyAsNew(),
        SplitNode split => new SplitNode
        {
            Orientation = split.Orientation,
            Divider = split.Divider,
            PositionMm = split.PositionMm,
            FirstIsPassive = split.FirstIsPassive,
            ProfileCode = split.ProfileCode,
            First = CopyAsNew(split.First),
            Second = CopyAsNew(split.Second)
        },
        _ => throw new NotSupportedException($"Unknown node type {node.GetType().Name}.")
    };

    /// <summary>
    /// Splits the undivided sash of a field.
    /// </summary>
    public static SplitNode SplitSash(
        Construction construction, ConstructionGeometry geometry, Guid fieldId,
        SplitOrientation orientation)
    {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(geometry);

        // A field already divided inside its sash is refused; its panes are split through
        // SplitField instead.
        if (construction.Find(fieldId) is not FieldNode field || field.Inner is not null)
        {
            throw new ArgumentException($"Field {fieldId} has no undivided sash.", nameof(fieldId));
        }

        var sash = geometry.Field(fieldId)?.Sash
                   ?? throw new ArgumentException($"Field {fieldId} has no undivided sash.", nameof(fieldId));
        // Both halves are fresh fields glazed like the sash's field, so the field keeps its own
        // fill while its glazing moves to the panes.
        field.Inner = InnerSplit(sash, sash.Light, orientation,
            FieldNode.GlazedLike(field), FieldNode.GlazedLike(field));
        return field.Inner;
    }

    /// <summary>Divides a field by a false mullion into two leaves.</summary>
    public static SplitNode SplitStulp(
        Construction construction, ConstructionGeometry geometry, Guid fieldId)
    {
        ArgumentNullException.ThrowIfNull(construction);

        if (construction.FindSashOwner(fieldId) is not null)
        {
            throw new ArgumentException("A false mullion cannot be inside a sash.", nameof(fieldId));
        }

        if (construction.Type == ConstructionType.CurtainWall
            && construction.FindParent(fieldId) is { Orientation: SplitOrientation.Horizontal })
        {
            throw new ArgumentException("A false mullion cannot divide a column with horizontal divisions.", nameof(fieldId));
        }

        // The field's own split does the division, so a curtain-wall field gets a whole-column
        // split; the casts below then assume both halves are plain fields.
        var split = SplitField(construction, geometry, fieldId, SplitOrientation.Vertical);
        var first = (FieldNode)split.First;
        var second = (FieldNode)split.Second;

        // A false mullion; the first leaf is the passive one, hinged left, the second hinged right.
        split.Divider = DividerKind.FalseMullion;
        split.FirstIsPassive = true;
        // A first half that is already a door leaf keeps both fills; otherwise a turn becomes turn
        // plus tilt-turn (a door leaf beside a turn leaf is no stulp pair), anything else turn
        // plus turn.
        if (first.Fill != FieldFill.DoorLeaf)
        {
            SetFill(second, first.Fill == FieldFill.Turn ? FieldFill.TiltTurn : FieldFill.Turn);
            SetFill(first, FieldFill.Turn);
        }
        first.Hinge = HingeSide.Left;
        second.Hinge = HingeSide.Right;
        return split;
    }

    /// <summary>Swaps which leaf of the two is the passive one, and their fillings.</summary>
    public static void SwapStulp(SplitNode split)
    {
        ArgumentNullException.ThrowIfNull(split);
        split.FirstIsPassive = !split.FirstIsPassive;
        // The passive flag always flips, but fills swap only when both halves are plain fields.
        if (split is { First: FieldNode first, Second: FieldNode second })
        {
            (first.Fill, second.Fill) = (second.Fill, first.Fill);
        }
    }

    /// <summary>Sets a field's filling, adjusting what depends on it.</summary>
    public static void SetFill(FieldNode field, FieldFill fill)
    {
        ArgumentNullException.ThrowIfNull(field);

        if (field.Fill != fill)
        {
            // Leaving or entering top-hung flips the direction: top-hung opens outward (as a
            // curtain-wall vent must), the rest fall back to inward.
            if (field.Fill == FieldFill.TopHung || fill == FieldFill.TopHung)
            {
                field.Direction = fill == FieldFill.TopHung
                    ? OpeningDirection.Outward : OpeningDirection.Inward;
            }
        }

        // Checked against the old fill before it is overwritten below, so leaving a sliding fill
        // can be detected.
        if (fill.IsSliding())
        {
            field.Direction = OpeningDirection.Inward;
        }
        else if (field.Fill.IsSliding())
        {
            // Out of sliding: no rolling direction, track or lock left.
            field.SlideTo = SlideDirection.Left;
            field.Track = 0;
            field.HasKeyLock = false;
        }

        field.Fill = fill;

        // A fill without a sash keeps only the first pane of any inner division, and with it that
        // pane's glazing.
        if (!fill.HasSash())
        {
            field.SashProfileCode = null;
            if (field.Inner is { } inner)
            {
                ReplaceInner(field, inner, inner.DescendantsAndSelf().OfType<FieldNode>().First());
            }
        }
    }

    /// <summary>
    /// Sets a field's filling; a field that becomes sliding slides towards its neighbouring pane.
    /// </summary>
    public static void SetFill(Construction construction, FieldNode field, FieldFill fill)
    {
        ArgumentNullException.ThrowIfNull(construction);

        // Must be read before the fill changes, or a field that already slides would be turned
        // again.
        var wasSliding = field.Fill.IsSliding();
        SetFill(field, fill);

        // Only on becoming sliding; a field that already slides keeps its direction.
        if (fill.IsSliding() && !wasSliding
            && SlideTowardsNeighbour(construction, field) is { } slideTo)
        {
            field.SlideTo = slideTo;
        }
    }

    /// <summary>
    /// The direction a field is to slide so its track faces a neighbouring pane — the left one
    /// rolling to the right — or none when it has none.
    /// </summary>
    public static SlideDirection? SlideTowardsNeighbour(Construction construction, FieldNode field)
    {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(field);

        ConstructionNode node = field;
        // The nearest vertical split above decides: the first side slides right towards the
        // second, the second slides left; none above gives null.
        while (construction.FindParent(node.Id) is { } parent)
        {
            if (parent.Orientation == SplitOrientation.Vertical)
            {
                return parent.First.Id == node.Id ? SlideDirection.Right : SlideDirection.Left;
            }

            node = parent;
        }

        return null;
    }

    /// <summary>What it would take to remove a division.</summary>
    public static DividerRemoval CheckRemoveDivider(Construction construction, Guid splitId)
    {
        ArgumentNullException.ThrowIfNull(construction);

        if (construction.Find(splitId) is not SplitNode split)
        {
            return DividerRemoval.NotADivider;
        }

        // Walks to the fields that meet at the divider: the last one on the first side and the
        // first one on the second.
        var first = EdgeField(split.First, split.Orientation, last: true, out var firstStulp);
        var second = EdgeField(split.Second, split.Orientation, last: false, out var secondStulp);

        // A missing edge field means a split the other way lies between; a field with its own
        // inner division also blocks.
        if (first is null || first.Inner is not null || second is null || second.Inner is not null)
        {
            return DividerRemoval.BlockedByInnerDividers;
        }

        // A false mullion on the way to either field blocks the removal.
        if (firstStulp || secondStulp)
        {
            return DividerRemoval.BlockedByStulp;
        }

        // Removal is allowed either way, but a sash on either side is lost because the joined
        // field is a plain glazed field.
        return first.Fill.HasSash() || second.Fill.HasSash()
            ? DividerRemoval.LosesSash
            : DividerRemoval.Allowed;
    }

    /// <summary>Removes a division, joining its two fields where they now touch.</summary>
    /// <returns>The joined field, or <c>null</c> when not allowed.</returns>
    public static FieldNode? RemoveDivider(Construction construction, Guid splitId)
    {
        var removal = CheckRemoveDivider(construction, splitId);
        if (removal is not (DividerRemoval.Allowed or DividerRemoval.LosesSash))
        {
            return null;
        }

        var split = (SplitNode)construction.Find(splitId)!;
        var owner = construction.FindSashOwner(splitId);

        var first = EdgeField(split.First, split.Orientation, last: true, out _)!;
        var second = EdgeField(split.Second, split.Orientation, last: false, out _)!;
        // The joined field copies the first field's glazing unless only the second one has glass.
        var result = FieldNode.GlazedLike(first.GlassCode is not null || second.GlassCode is null ? first : second);

        // The first side's edge field becomes the joined field, then that whole side replaces the
        // second side's edge field, so the divider disappears and the rest of both sides stays.
        var newFirst = ReplaceEdgeField(split.First, last: true, result);
        var newSplit = ReplaceEdgeField(split.Second, last: false, newFirst);
        if (owner is null)
        {
            Replace(construction, split, newSplit);
        }
        else
        {
            ReplaceInner(owner, split, newSplit);
            // Inner still set means the sash keeps several panes; otherwise the sash field itself
            // now stands for the joined field.
            if (owner.Inner is not null)
            {
                return result;
            }
            // No panes left: the sash holds a single field now, which takes the sash's place.
            return owner;
        }

        return result;
    }

    /// <summary>Switches the system, dropping the profiles chosen before. Fillings stay.</summary>
    public static void ChangeSystem(Construction construction, string systemCode)
    {
        ArgumentNullException.ThrowIfNull(construction);
        construction.SystemCode = systemCode;
        // Cleared profile codes mean none is chosen; fills and divisions are left as they are.
        construction.FrameProfileCode = construction.SashProfileCode = construction.MullionProfileCode
            = construction.TransomProfileCode = construction.StulpProfileCode
            = construction.BeadProfileCode = construction.ThresholdProfileCode = construction.CapProfileCode
            = construction.PressurePlateProfileCode = construction.VentFrameProfileCode = null;
        construction.NoBead = false;
        // Hardware and reinforcement may not belong to the new system.
        construction.HardwareCodes = null;
        construction.ReinforcementCodes = null;

        // Per-field and per-split choices are cleared too, since they name profiles of the old
        // system.
        foreach (var node in construction.Nodes)
        {
            if (node is FieldNode field)
            {
                field.SashProfileCode = null;
                field.BeadProfileCode = null;
                field.InnerGasketCode = field.OuterGasketCode = null;
                field.GlazingByHand = false;
            }
            else if (node is SplitNode split)
            {
                split.ProfileCode = null;
            }
        }
    }

    /// <summary>Moves a division (mm).</summary>
    public static void SetSplitPosition(Construction construction, Guid splitId, decimal positionMm)
    {
        ArgumentNullException.ThrowIfNull(construction);
        if (construction.Find(splitId) is not SplitNode split)
        {
            throw new ArgumentException($"Split {splitId} not found.", nameof(splitId));
        }

        split.PositionMm = positionMm;
    }

    /// <summary>Changes the overall size, moving divisions in proportion to it.</summary>
    public static void Resize(Construction construction, decimal widthMm, decimal heightMm)
    {
        ArgumentNullException.ThrowIfNull(construction);

        // Each division scales with the extent it is measured along; with a width of 1000 going to
        // 1500, a mullion at 400 moves to 600.
        foreach (var node in construction.Nodes.OfType<SplitNode>())
        {
            var oldExtent = node.Orientation == SplitOrientation.Vertical
                ? construction.WidthMm : construction.HeightMm;
            var newExtent = node.Orientation == SplitOrientation.Vertical ? widthMm : heightMm;
            // A zero old extent is skipped to avoid dividing by zero.
            if (oldExtent > 0 && oldExtent != newExtent)
            {
                node.PositionMm = Math.Round(node.PositionMm * newExtent / oldExtent, 1,
                    MidpointRounding.AwayFromZero);
            }
        }

        if (construction.Shape is { } shape
            && construction.WidthMm > 0 && construction.HeightMm > 0)
        {
            var oldWidth = construction.WidthMm;
            var oldHeight = construction.HeightMm;
            foreach (var point in shape.Top)
            {
                // Points lying exactly on the old full width or height snap to the new one, so
                // rounding cannot leave the outline short of the edge.
                point.XMm = point.XMm == oldWidth
                    ? widthMm
                    : Math.Round(point.XMm * widthMm / oldWidth, 1, MidpointRounding.AwayFromZero);
                point.HeightMm = point.HeightMm == oldHeight
                    ? heightMm
                    : Math.Round(point.HeightMm * heightMm / oldHeight, 1, MidpointRounding.AwayFromZero);
            }
        }

        construction.WidthMm = widthMm;
        construction.HeightMm = heightMm;
    }

    /// <summary>Sets the outline, adjusting the overall height to its highest point.</summary>
    public static void SetShape(Construction construction, ConstructionShape? shape)
    {
        ArgumentNullException.ThrowIfNull(construction);

        if (shape is null || shape.Top.Count == 0)
        {
            construction.Shape = null;
            return;
        }

        // The outline's highest point sets the overall height.
        var newHeight = shape.Top.Max(p => p.HeightMm);
        if (newHeight != construction.HeightMm && newHeight > 0)
        {
            // Only divisions outside sashes move, each by the full change in height rather than in
            // proportion.
            foreach (var split in construction.Nodes.OfType<SplitNode>()
                         .Where(s => s.Orientation == SplitOrientation.Horizontal
                                     && construction.FindSashOwner(s.Id) is null))
            {
                split.PositionMm += newHeight - construction.HeightMm;
            }

            construction.HeightMm = newHeight;
        }

        // An outline that is no longer shaped at the new height is dropped and the construction
        // becomes rectangular.
        construction.Shape = shape.IsShapedFor(newHeight) ? shape : null;
    }

    /// <summary>Splits a pane inside its sash.</summary>
    private static SplitNode SplitPane(
        Construction construction, ConstructionGeometry geometry,
        FieldNode owner, FieldNode pane, SplitOrientation orientation)
    {
        var sashGeometry = geometry.Field(owner.Id)?.Sash
                           ?? throw new ArgumentException($"No sash geometry for field {owner.Id}.", nameof(owner));

        var paneGeometry = geometry.Pane(pane.Id)
                           ?? throw new ArgumentException($"No geometry for pane {pane.Id}.", nameof(pane));

        var output = InnerSplit(sashGeometry, paneGeometry.Light, orientation, pane, pane.CopyAsNew());
        Replace(construction, pane, output);
        return output;
    }

    /// <summary>
    /// A division through the middle of a light inside a sash, its position measured from the
    /// sash's outer left edge (vertical) or outer bottom edge (horizontal).
    /// </summary>
    private static SplitNode InnerSplit(
        SashGeometry sash, RectMm light, SplitOrientation orientation,
        FieldNode first, FieldNode second)
    {
        // Positions inside a sash are relative: from the sash's outer left edge, or up from its
        // outer bottom edge, so a pane centred 300 above a sash bottom at Y 1200 gives 300.
        var centre = orientation == SplitOrientation.Vertical
            ? light.X + light.Width / 2m - sash.Outer.X
            : sash.Outer.Bottom - (light.Y + light.Height / 2m);

        return new SplitNode
        {
            Orientation = orientation,
            PositionMm = Math.Round(centre, 1, MidpointRounding.AwayFromZero),
            First = first,
            Second = second
        };
    }

    /// <summary>
    /// The field at the first (last) end along the orientation, or <c>null</c> when a split the
    /// other way is in between.
    /// </summary>
    private static FieldNode? EdgeField(ConstructionNode node, SplitOrientation orientation, bool last,
        out bool inStulp)
    {
        inStulp = false;
        for (;;)
        {
            // Follows only splits along the given orientation; a split the other way stops with
            // null.
            if (node is not SplitNode split)
            {
                return (FieldNode)node;
            }

            if (split.Orientation != orientation)
            {
                return null;
            }

            // Notes any false mullion passed on the way so removal can be blocked.
            inStulp |= Construction.IsStulp(split);
            node = last ? split.Second : split.First;
        }
    }

    /// <summary>Returns the subtree with its first (last) edge field replaced by <paramref name="replacement"/>.</summary>
    private static ConstructionNode ReplaceEdgeField(ConstructionNode node, bool last, ConstructionNode replacement)
    {
        // Rebuilds the path down to the edge in place and returns the same split objects.
        if (node is not SplitNode split)
        {
            return replacement;
        }

        if (last)
        {
            split.Second = ReplaceEdgeField(split.Second, last, replacement);
        }
        else
        {
            split.First = ReplaceEdgeField(split.First, last, replacement);
        }

        return split;
    }

    /// <summary>Replaces a split inside a sash with <paramref name="newNode"/>.</summary>
    private static void ReplaceInner(FieldNode owner, SplitNode oldSplit, ConstructionNode newNode)
    {
        // Replacing the sash's top split with a single field clears Inner and moves that field's
        // glazing onto the sash.
        if (ReferenceEquals(owner.Inner, oldSplit))
        {
            owner.Inner = newNode as SplitNode;
            if (newNode is FieldNode field)
            {
                // Last field: the sash glazes with a single pane again.
                owner.CopyGlazing(field);
            }
        }
        else
        {
            // Otherwise the split sits deeper; its parent must exist inside the sash, or First
            // throws.
            var splits = owner.Inner!.DescendantsAndSelf().OfType<SplitNode>();
            var parent = splits.First(s => ReferenceEquals(s.First, oldSplit) || ReferenceEquals(s.Second, oldSplit));
            if (ReferenceEquals(parent.First, oldSplit))
            {
                parent.First = newNode;
            }
            else
            {
                parent.Second = newNode;
            }
        }
    }

    /// <summary>Puts <paramref name="newNode"/> where <paramref name="oldNode"/> is.</summary>
    private static void Replace(Construction construction, ConstructionNode oldNode, ConstructionNode newNode)
    {
        // The root has no parent, so it is swapped directly.
        if (ReferenceEquals(construction.Root, oldNode))
        {
            construction.Root = newNode;
            return;
        }

        var parent = construction.FindParent(oldNode.Id)
                     ?? throw new InvalidOperationException("Node is not part of the construction.");
        if (ReferenceEquals(parent.First, oldNode))
        {
            parent.First = newNode;
        }
        else
        {
            parent.Second = newNode;
        }
    }
}
