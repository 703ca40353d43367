using RalraRa.Core.Constructions;
using RalraRa.Core.Snapshots;

namespace RalraRa.Core.Orders;

/// <summary>A position of an order together with its glass rule issues.</summary>
public sealed record GlassRuleWarning(int Position, IReadOnlyList<RuleIssue> Issues);

/// <summary>Which positions of an order have glass rule issues.</summary>
public static class GlassRuleCheck
{
    /// <summary>The positions whose construction has pane rule issues. Issues tied to a
    /// bead are excluded.</summary>
    public static IReadOnlyList<GlassRuleWarning> Warnings(Order order, OrderCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(order);
        ArgumentNullException.ThrowIfNull(catalog);
        // With a catalog that failed to load no construction can be analysed, so no position is
        // flagged.
        if (catalog.Problem is not null)
            return [];
        var warnings = new List<GlassRuleWarning>();
        foreach (var item in order.OrderedItems)
        {
            Construction construction;
            // A position whose stored construction cannot be read is skipped rather than failing
            // the whole check.
            try { construction = item.ReadConstruction(); }
            catch (ConstructionFormatException) { continue; }
            var geometry = ConstructionAnalyzer.Analyze(construction, catalog.Catalog).Geometry;
            var issues = geometry?.Fields
                             .SelectMany(f => f.Panes)
                             .SelectMany(p => p.RuleIssues)
                             .Where(i => i.Bead is null)
                             .Distinct()
                             .ToList()
                         ?? [];
            if (issues.Count > 0)
                warnings.Add(new GlassRuleWarning(item.Position, issues));
        }
        return warnings;
    }
}
