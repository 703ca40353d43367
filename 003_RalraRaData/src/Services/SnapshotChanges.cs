namespace RalraRa.Data.Services;

using RalraRa.Core.Common;
using RalraRa.Core.Orders;
using RalraRa.Core.Snapshots;

/// <summary>What a notice says about an order's price snapshot.</summary>
public enum SnapshotState
{
    /// <summary>A frozen order with no snapshot, or one that cannot be read.</summary>
    Missing,

    /// <summary>The snapshot no longer matches the current rules.</summary>
    Outdated,

    /// <summary>The snapshot was taken again.</summary>
    Resynchronized,
}

public sealed record SnapshotNotice(
    int OrderId,
    string Number,
    OrderStatus Status,
    SnapshotState State);

/// <summary>
/// Positional record, so two updates compare equal only when every field matches, including each
/// list reference.
/// </summary>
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
    /// Set separately from the constructor arguments; left unset it stays false, so updates read as
    /// non-first by default.
    /// </summary>
    public bool IsFirst { get; init; }
}
