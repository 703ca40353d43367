using System.Collections.Generic;
using RalraRa.Core.Cutting;
using RalraRa.Core.Common;
using RalraRa.Core.Orders;

namespace RalraRa.Data.Services;

/// <summary>
/// Immutable result of one cutting-plan run; warnings do not stop planning, while failed and
/// unpinned positions are listed apart from the plan.
/// </summary>
public sealed record CuttingPlanResult(
    CuttingPlan Plan,
    IReadOnlyList<int> OrderIds,
    IReadOnlyList<string> OrderNumbers,
    IReadOnlyList<ValidationError> Warnings,
    IReadOnlyList<PositionFailure> Failures,
    IReadOnlyList<UnpinnedPosition> Unpinned)
{
    /// <summary>
    /// Maps a key to a profile copy display number; empty unless set on initialization.
    /// </summary>
    public IReadOnlyDictionary<int, string> Copies { get; init; } = new Dictionary<int, string>();
}
