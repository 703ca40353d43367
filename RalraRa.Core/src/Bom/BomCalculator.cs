/*
 * Computes a priced bill of materials for a construction. It first analyses the construction
 * against the catalog and returns a bill with no lines and only errors when the system, the
 * geometry, required materials or profiles are missing. Otherwise it builds one shared context and
 * one builder, applies each rule to them in turn and returns the builder's result.
 */
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;
using RalraRa.Core.Pricing;

namespace RalraRa.Core.Bom;

/// <summary>
/// Calculates a pricing bill of materials from a construction. The rules are pluggable —
/// callers may supply their own set.
/// </summary>
public static class BomCalculator {
    /// <summary>
    /// The default rules run in this listed order, so within each group the lines from earlier
    /// rules come first.
    /// </summary>
    public static IReadOnlyList<IBomRule> DefaultRules { get; } = [
        new FrameRule(), new DividerRule(), new CurtainWallRule(), new SashRule(), new BeadRule(),
        new GlassRule(), new GasketRule(),
        new HardwareRule(), new ReinforcementRule(),
    ];

    public static BillOfMaterials Calculate(
        Construction construction, ConstructionCatalog catalog, BomPricing pricing, IReadOnlyList<IBomRule>? rules = null) {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(catalog);
        ArgumentNullException.ThrowIfNull(pricing);
        ConstructionAnalysis analysis = ConstructionAnalyzer.Analyze(construction, catalog);
        if (analysis.System is null || analysis.Geometry is null) return Empty(pricing);
        IReadOnlyList<ValidationError> missing = MaterialUsage.Missing(analysis);
        // Missing materials are returned as the bill's warnings, with no lines.
        if (missing is { Count: > 0 }) return new BillOfMaterials(pricing.Currency, [], missing);

        var profileErrors = new List<ValidationError>();
        ConstructionProfiles? profiles = ConstructionProfiles.Resolve(construction, analysis.System, profileErrors);
        // A failed profile resolution returns the same no-geometry bill as missing geometry.
        if (profiles is null) return Empty(pricing);

        var context = new BomContext(construction, analysis.System, profiles, analysis.Geometry, catalog);
        var builder = new BomBuilder(pricing, context.Color);
        // A supplied rule list replaces the defaults entirely, and the builder prices profiles in
        // the colour taken from the context.
        foreach (IBomRule rule in rules ?? DefaultRules) rule.Apply(context, builder);
        return builder.Build();
    }

    private static BillOfMaterials Empty(BomPricing pricing) =>
        new(pricing.Currency, [], [new ValidationError("Bom", "Bom_NoGeometry")]);
}

/// <summary>
/// The converter supplies the exchange rates, and Currency is the target currency for every line
/// price and for the bill itself.
/// </summary>
public sealed record BomPricing(CurrencyConverter Converter, Currency Currency);
