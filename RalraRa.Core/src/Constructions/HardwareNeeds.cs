using RalraRa.Core.Catalog;

namespace RalraRa.Core.Constructions;

/// <summary>
/// The hardware a drawn construction consumes, decided
/// by what its fields contain. A passive leaf beside a stulp takes the stulp set; a sliding
/// leaf takes only its lock.
/// </summary>
public static class HardwareNeeds
{
    /// <summary>
    /// Hardware of one field. A passive leaf takes the stulp set, a shaped sash its own hinge,
    /// and a top-hung hinge is chosen by the opening direction.
    /// </summary>
    public static IReadOnlyList<HardwareKind> Of(FieldNode field, bool isPassive,
        bool isShaped = false) => field.Fill switch
    {
        FieldFill.DoorLeaf when isPassive => [HardwareKind.StulpSet, HardwareKind.Hinge],
        FieldFill.DoorLeaf => [HardwareKind.Lock, HardwareKind.Handle, HardwareKind.Hinge],
        _ when isPassive => [HardwareKind.StulpSet],
        FieldFill.Turn => [isShaped
            ? HardwareKind.TurnShapedSet : HardwareKind.TurnSet, HardwareKind.Handle],
        FieldFill.Tilt => [isShaped
            ? HardwareKind.TiltShapedSet : HardwareKind.TiltSet, HardwareKind.Handle],
        FieldFill.TopHung => [field.Direction == OpeningDirection.Outward
            ? HardwareKind.TopHungSet
            : HardwareKind.TopHungInwardSet, HardwareKind.Handle],
        FieldFill.TiltTurn => [HardwareKind.TiltTurnSet, HardwareKind.Handle],
        FieldFill.Sliding => [field.HasKeyLock
            ? HardwareKind.SlidingKeyedSet
            : HardwareKind.SlidingSet],
        FieldFill.LiftSliding => [field.HasKeyLock
            ? HardwareKind.LiftSlidingKeyedSet
            : HardwareKind.LiftSlidingSet],
        _ => [],
    };

    /// <summary>
    /// The hardware of the drawn tree, each kind once, in kind order.
    /// </summary>
    public static IReadOnlyList<HardwareKind> Of(Construction construction)
    {
        // Fields are marked passive only through stulp splits. A horizontal split passes the flags
        // to both halves, and a vertical split keeps only the outer-side flag for each half.
        ArgumentNullException.ThrowIfNull(construction);
        // Shaped sashes take their own hinges; rectangular ones keep the plain
        // turn/tilt sets.
        var shaped = ConstructionShape.ShapedFieldIds(construction);
        // Distinct plus Order gives a set in enum order, so counts are not carried here.
        return Visit(construction.Root, false, false, shaped).Distinct().Order().ToList();
    }

    private static IEnumerable<HardwareKind> Visit(ConstructionNode node, bool leftPassive, bool rightPassive,
        IReadOnlySet<Guid> shaped) => node switch
    {
        FieldNode field => Of(field, leftPassive || rightPassive, shaped.Contains(field.Id)),
        SplitNode split
            when Construction.IsStulp(split) =>
            Visit(split.First, leftPassive, split.FirstIsPassive, shaped)
                .Concat(Visit(split.Second, !split.FirstIsPassive, rightPassive, shaped)),
        SplitNode split when split.Orientation == SplitOrientation.Vertical =>
            Visit(split.First, leftPassive, false, shaped)
                .Concat(Visit(split.Second, false, rightPassive, shaped)),
        SplitNode split =>
            Visit(split.First, leftPassive, rightPassive, shaped)
                .Concat(Visit(split.Second, leftPassive, rightPassive, shaped)),
        _ => [],
    };
}
