using System.Runtime.CompilerServices;

namespace RalraRa.Core.Constructions;

/// <summary>
/// Questions asked of a <see cref="FieldFill"/>.
/// </summary>
public static class FieldFillExtensions
{
    /// <summary>
    /// Whether the field is a movable leaf; only such a field carries and needs a sash.
    /// </summary>
    public static bool HasSash(this FieldFill fill) => fill != FieldFill.Fixed;

    /// <summary>
    /// Whether the field must know which jamb hangs it.
    /// </summary>
    public static bool HasHingeSide(this FieldFill fill) => fill is FieldFill.Turn
        or FieldFill.TiltTurn or FieldFill.DoorLeaf;

    /// <summary>
    /// Whether the leaf runs in a rail rather than turning on its jambs.
    /// </summary>
    public static bool IsSliding(this FieldFill fill) => fill is FieldFill.Sliding or FieldFill.LiftSliding;
}
