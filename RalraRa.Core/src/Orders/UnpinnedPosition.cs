using RalraRa.Core.Common;
using RalraRa.Core.Constructions;

namespace RalraRa.Core.Orders;

/// <summary>
/// A position with no prices behind it, and its materials.
///
/// Whether the position can still be edited is decided by the caller and
/// only selects which warning is shown.
/// </summary>
public sealed record UnpinnedPosition(
    string OrderNumber,
    int Position,
    UnpinnedMaterials Materials,
    bool IsEditable)
{
    public const string EditableKey = "Order_PositionUnpinned";
    public const string LockedKey = "Order_PositionUnpinnedLocked";

    /// <summary>
    /// Recognises both variants, so callers can find unpinned warnings whichever key was chosen.
    /// </summary>
    public static bool IsWarning(ValidationError warning)
    {
        ArgumentNullException.ThrowIfNull(warning);

        return warning.MessageKey is EditableKey or LockedKey;
    }

    public ValidationError ToWarning() =>
        new(nameof(Position), IsEditable ? EditableKey : LockedKey, OrderNumber, Position, Materials);
}
