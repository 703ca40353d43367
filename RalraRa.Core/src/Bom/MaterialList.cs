namespace RalraRa.Core.Bom;

/// <summary>
/// Aggregated consumable totals for one order: the material list printed at
/// the bottom of the order sheet. This class re-derives nothing and owns no
/// arithmetic beyond summing the per-position BOM lines.
///
/// Lines aggregate on <i>group + code + unit</i>, the code compared trimmed
/// and case-insensitively, so the same code added by different rules or on
/// different positions sums into one material list row.
/// </summary>
public static class MaterialList
{
    /// <summary>
    /// Sums every position's BOM lines by <i>group + code + unit</i> and
    /// multiplies by the owning position's count.
    ///
    /// <paramref name="groups"/> decides which groups are included; lines
    /// with no code or a non-positive quantity, and positions with a
    /// non-positive count, are skipped.
    /// </summary>
    public static IReadOnlyList<MaterialListLine> Build(
        IEnumerable<PositionBom> positions,
        params BomGroup[] groups)
    {
        // An empty groups array is allowed, but no line passes the group filter, so the result is
        // empty. Calling with no group arguments does the same.
        ArgumentNullException.ThrowIfNull(positions);
        ArgumentNullException.ThrowIfNull(groups);
        // Positions with a count of zero or less drop out before their lines are read. Each kept
        // line is scaled by its position's count: 2.5 m × 3 positions = 7.5 m.
        return positions
            .Where(static p => p.Quantity > 0)
            .SelectMany(p => p.Bom.Lines
                .Where(l => groups.Contains(l.Group)
                          && l.Quantity > 0m
                          && !string.IsNullOrWhiteSpace(l.Code))
                .Select(l => (p.Position, Line: l, Scaled: l.Quantity * p.Quantity)))
            .GroupBy(static x => (x.Line.Group, Code: x.Line.Code.Trim().ToUpperInvariant(),
                                   x.Line.Unit))
            .Select(static g => new MaterialListLine(
                Group: g.Key.Group,
                Code: g.First().Line.Code.Trim(),
                Name: g.First().Line.Name,
                Unit: g.Key.Unit,
                Quantity: g.Sum(static x => x.Scaled),
                Positions: [.. g.Select(static x => x.Position).Distinct().Order()]))
            .OrderBy(static l => l.Group)
            .ThenBy(static l => l.Code, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
