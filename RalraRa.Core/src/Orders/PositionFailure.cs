using RalraRa.Core.Common;

namespace RalraRa.Core.Orders;

/// <summary>
/// A position that could not be read: which order and position it is, and why.
/// </summary>
public sealed record PositionFailure(
    string OrderNumber,
    int Position,
    IReadOnlyList<ValidationError> Reasons)
{
    public const string MessageKey = "Order_PositionFailed";

    /// <summary>
    /// Keyed by Position so the warning attaches to the position field; the reasons travel along as
    /// arguments.
    /// </summary>
    public ValidationError ToWarning() =>
        new(nameof(Position), MessageKey, OrderNumber, Position, Reasons);
}
