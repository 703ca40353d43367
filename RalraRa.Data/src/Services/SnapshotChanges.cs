/*
 * Immutable records: an order's snapshot notice, and an update carrying old and new JSON, changes
 * and errors.
 */
namespace RalraRa.Data.Services;

using RalraRa.Core.Common;
using RalraRa.Core.Orders;
using RalraRa.Core.Snapshots;

public sealed record SnapshotNotice(
    int OrderId,
    string Number,
    OrderStatus Status,
    SnapshotState State);

public sealed record SnapshotUpdate(
    int OrderId,
    bool IsCompletion,
    string OldJson,
    string NewJson,
    IReadOnlyList<CalculationChange> Changes,
    bool IsCut,
    IReadOnlyList<ValidationError> Errors)
{
    /// <summary>
    /// Not among the positional parameters, so it is set only through an object initializer or a
    /// with expression.
    /// </summary>
    public bool IsFirst { get; init; }
}
