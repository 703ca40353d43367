/*
 * Names the preset constructions, from sash windows and doors to curtain-wall grids and shaped
 * outlines; values are implicit, in declared order.
 */
namespace RalraRa.Core.Constructions;

public enum ConstructionTemplate
{
    SingleSashWindow,
    DoubleSashWindow,
    TripleSashWindow,
    BalconyDoor,
    EntranceDoor,
    WindowWithFanlight,
    DoubleSashStulp,
    SlidingLeftFixedRight,
    SlidingRightFixedLeft,
    CurtainWall2x2,
    CurtainWall3x2,
    CurtainWall3x3,
    CurtainWall3x2Vent,
    TrapezoidWindow,
    GableWindow,
}
