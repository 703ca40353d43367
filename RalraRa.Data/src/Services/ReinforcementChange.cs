using RalraRa.Core.Constructions;

namespace RalraRa.Data.Services;

/// <summary>
/// Which characteristics a reinforcement change has to be adjusted in. A
/// reinforcement exists only inside one aluminum system/profile, so the impact is
/// derived from <see cref="PinnedReinforcementUse"/> rows.
/// </summary>
public sealed record ReinforcementChange(
    string? SystemCode,
    string? ProfileCode,
    string? OldCode,
    string NewCode,
    IReadOnlyList<OrderUse> Orders)
{
    public static ReinforcementChange Create(string? systemCode, string? profileCode,
        string? oldCode, string newCode, IEnumerable<PinnedReinforcementUse> uses)
    {
        ArgumentNullException.ThrowIfNull(uses);

        // Only affected orders whose pinned code differs from the new code count, since a line
        // already on the new code needs no change.
        List<OrderUse> orders = uses
            .Where(u => u.Order.IsAffected && !ReinforcementPins.Same(u.Code, newCode))
            .Select(u => u.Order)
            .Distinct()
            .ToList();

        return new ReinforcementChange(systemCode, profileCode, oldCode, newCode, orders);
    }
}

/// <summary>A pinned reinforcement line together with its locked order.</summary>
public sealed record PinnedReinforcementUse(OrderUse Order, string? Code);
