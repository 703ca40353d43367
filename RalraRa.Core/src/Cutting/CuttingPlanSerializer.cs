using System.Text.Json;
using RalraRa.Core.Orders;

namespace RalraRa.Core.Cutting;

/// <summary>Serializes a <see cref="CuttingPlan"/> to/from JSON, optionally with the missing-stock failures attached.</summary>
public static class CuttingPlanSerializer
{
    /// <summary>
    /// Enums are written as their names, not numbers, and computed read-only properties of the
    /// stored records are left out of the JSON.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new() { Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() }, IgnoreReadOnlyProperties = true };

    /// <summary>Serializes the plan — and, when given, the missing-stock failures where each reason is its resource key plus positional args.</summary>
    public static string Serialize(CuttingPlan plan, IReadOnlyList<PositionFailure>? failures = null)
    {
        ArgumentNullException.ThrowIfNull(plan);
        // A null or empty failure list stores no Missing array at all, so a plan without failures
        // serializes to just its groups.
        var missing = failures is { Count: > 0 }
            ? failures.Select(f => new StoredFailure(f.OrderNumber, f.Position, f.Reasons.Select(r => string.Join(' ', new object[] { r.MessageKey }.Concat(r.Args))).ToList())).ToList()
            : null;

        // Each reason becomes its key followed by its args joined by spaces, e.g. key "K" with
        // args 3 and "x" gives "K 3 x"; only order and position are read back.
        return JsonSerializer.Serialize(new Stored(plan.Groups, missing), Options);
    }

    /// <summary>
    /// Only the groups come back; validation errors are not stored, so a loaded plan always carries
    /// an empty error list. Input of "null" throws instead of yielding a null plan.
    /// </summary>
    public static CuttingPlan Deserialize(string json) =>
        new((JsonSerializer.Deserialize<Stored>(json, Options) ?? throw new JsonException("Empty cutting plan.")).Groups, Array.Empty<RalraRa.Core.Common.ValidationError>());

    /// <summary>The missing positions stored on a plan row, if any (empty when the plan has none).</summary>
    public static IReadOnlyList<(string Order, int Position)> ReadMissingPositions(string json) =>
        (JsonSerializer.Deserialize<Stored>(json, Options) ?? throw new JsonException("Empty cutting plan.")).Missing?.Select(m => (m.OrderNumber, m.Position)).ToList() ?? [];

    /// <summary>
    /// Missing is omitted when null, so rows written without failures read back with Missing null
    /// and ReadMissingPositions returns an empty list.
    /// </summary>
    private sealed record Stored(
        IReadOnlyList<CutGroupResult> Groups,
        [property: System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)] IReadOnlyList<StoredFailure>? Missing = null);

    /// <summary>Reason = resource key + positional args, rendered against the current locale when shown.</summary>
    private sealed record StoredFailure(string OrderNumber, int Position, IReadOnlyList<string> Reasons);
}
