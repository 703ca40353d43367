using RalraRa.Core.Bom;
using RalraRa.Core.Catalog;
using RalraRa.Core.Defaults;

namespace RalraRa.Core.Constructions;

/// <summary>
/// The handle-height rule. The handle sits at <c>SashHandleHeightPercent</c> of the
/// sash height; a door leaf or sliding leaf takes the system constant <c>DoorHandleHeightMm</c>.
/// </summary>
public sealed record HandleHeightRule(decimal SashPercent, decimal DoorLeafMm)
{
    /// <summary>Fallback rule (50 %, 1050 mm).</summary>
    public static HandleHeightRule Default { get; } = new(DomainDefaults.SashHandleHeightPercent, DomainDefaults.DoorHandleHeightMm);

    /// <summary>The rule as the system catalogues it.</summary>
    public static HandleHeightRule For(ProfileSystem system)
    {
        ArgumentNullException.ThrowIfNull(system);
        return new HandleHeightRule(system.SashHandleHeightPercent, system.DoorHandleHeightMm);
    }

    /// <summary>
    /// Height of the handle centre above the sash's bottom edge. Null for a field without a
    /// sash, for a passive leaf, and for fixed, tilt and top-hung fields, whose handle carries
    /// no height.
    /// </summary>
    public decimal? HeightMm(FieldGeometry field)
    {
        ArgumentNullException.ThrowIfNull(field);
        var sash = field.Sash;
        // Passive leaves and fields without a vertical handle position get no height.
        if (sash is null || field.IsPassive || field.Field.Fill is FieldFill.Fixed or FieldFill.Tilt or FieldFill.TopHung)
        {
            return null;
        }
        var height = sash.Outer.Height;
        // Door and sliding leaves use a fixed distance. Other leaves use a percentage, so a 1400
        // mm sash at 50 % puts the handle at 700 mm.
        var raw = field.Field.Fill == FieldFill.DoorLeaf || field.Field.Fill.IsSliding()
            ? DoorLeafMm
            : height * SashPercent / 100m;
        // A shaped sash's handle belongs to the jamb that carries it. Do not use the opening's
        // vertical midpoint: that may be outside, or pass through, the actual sash projection.
        if (ShapedSideLimit(field) is { } limit) { height = limit; }
        // The result is clamped to 0 through the available height and rounded to 0.1 mm, with
        // midpoints away from zero.
        return Math.Round(Math.Clamp(raw, 0, Math.Max(0, height)), 1, MidpointRounding.AwayFromZero);
    }

    private static decimal? ShapedSideLimit(FieldGeometry field)
    {
        var sash = field.Sash;
        if (sash?.OuterShape is not { } shape) { return null; }
        var handleSideIsRight = HandleSide(field.Field) == MemberSides.Right;
        // The usable height is the handle-side jamb height minus the sash face width, floored at
        // zero.
        return Math.Max(0, shape.SideHeight(handleSideIsRight) - sash.Profile.FaceWidthMm);
    }

    /// <summary>Whether a shaped sash side clipped the handle below the height the percentage
    /// rule asks for.</summary>
    public bool IsLowered(FieldGeometry field)
    {
        ArgumentNullException.ThrowIfNull(field);
        var sash = field.Sash;
        // A lowered result is reported only when HeightMm would return a value, so handle-less
        // fields are never lowered.
        if (sash?.OuterShape is { } shape && ShapedSideLimit(field) is { } limit && HeightMm(field) is { })
        {
            // This compares the percentage target even for door and sliding leaves, whose actual
            // request is DoorLeafMm.
            return sash.Outer.Height * SashPercent / 100m > limit;
        }
        return false;
    }

    /// <summary>
    /// Which member carries the handle: a top-hung sash at the bottom, a tilt sash at the top,
    /// a sliding leaf toward its travel, any other leaf opposite its hinge; a fixed field none.
    /// </summary>
    public static MemberSides HandleSide(FieldNode field)
    {
        ArgumentNullException.ThrowIfNull(field);
        return field.Fill switch
        {
            FieldFill.Fixed => MemberSides.None,
            // Top-hung and tilt are handled following their own manufacturing
            // convention, not their drawing hinge side.
            FieldFill.Tilt => MemberSides.Top,
            FieldFill.TopHung => MemberSides.Bottom,
            // A sliding leaf's handle leads toward SlideTo.
            FieldFill.Sliding or FieldFill.LiftSliding => field.SlideTo == SlideDirection.Right
                ? MemberSides.Right
                : MemberSides.Left,
            _ => field.Hinge == HingeSide.Left ? MemberSides.Right : MemberSides.Left,
        };
    }
}
