using RalraRa.Core.Catalog;

namespace RalraRa.Core.Constructions;

/// <summary>
/// Pane + resolved system → bead and gaskets by measured glass thickness.
/// </summary>
public static class GlazingTable
{
    /// <summary>Round the filler thickness to whole millimetres before selecting the table band.</summary>
    public static decimal SearchThickness(decimal thicknessMm) => decimal.Round(thicknessMm, 0, MidpointRounding.AwayFromZero);

    /// <summary>The band a filler thickness lies in, honouring the system's own bounds.</summary>
    /// <remarks>
    /// Rounding precedes the band test; of overlapping bands the one starting lowest wins.
    /// </remarks>
    public static GlazingRule? Find(ProfileSystem system, decimal thicknessMm)
    {
        ArgumentNullException.ThrowIfNull(system);
        // Bands are tested against the rounded value. A 24.5 mm filler searches as 25 and a 24.4
        // mm filler as 24, so a band ending at 24 still catches 24.4.
        var rounded = SearchThickness(thicknessMm);
        return system.GlazingRules
            .Where(r => r.FromMm <= rounded && rounded <= r.ToMm)
            .OrderBy(r => r.FromMm)
            .ThenBy(r => r.Id)
            .FirstOrDefault();
    }

    /// <summary>
    /// Stamp a pane from its construction's system. Nothing is cleared without an answer —
    /// a thickness absent from the table is reported, not substituted.
    /// </summary>
    public static GlazingChoice Apply(Construction construction, FieldNode pane, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(pane);
        ArgumentNullException.ThrowIfNull(catalog);
        // A hand-set glazing is never overwritten by the table.
        if (pane.GlazingByHand) { return GlazingChoice.ByHand; }
        var system = catalog.FindSystem(construction.SystemCode);
        // A missing system and an empty table both report NoTable, so the pane keeps its current
        // codes.
        if (system?.GlazingRules is not { Count: > 0 }) { return GlazingChoice.NoTable; }
        var glass = catalog.FindGlass(pane.GlassCode);
        if (glass is null) { return GlazingChoice.NoGlass; }
        var rule = Find(system, glass.ThicknessMm);
        if (rule is null) { return GlazingChoice.NotFound; }
        // A curtain wall's modular glazing bead replaces the profile bead in the procurement.
        if (construction.Type != ConstructionType.CurtainWall && rule.BeadProfileId is { } beadId)
        {
            // The bead is taken only when the id names a Bead-role profile of this same system.
            // Otherwise the previous bead code is left in place.
            var bead = system.Profiles.FirstOrDefault(p => p.Id == beadId && p.Role == ProfileRole.Bead);
            if (bead is not null) { pane.BeadProfileCode = bead.Code; }
        }
        // The gasket codes are overwritten even when the id is null or unknown, which clears them
        // to null.
        pane.InnerGasketCode = GasketCode(catalog, rule.InnerGasketId);
        pane.OuterGasketCode = GasketCode(catalog, rule.OuterGasketId);
        return GlazingChoice.Applied;
    }

    /// <summary>Stamp every glazed pane of a construction; returns the panes whose thickness has no table row.</summary>
    public static IReadOnlyList<FieldNode> ApplyAll(Construction construction, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(construction);
        // Apply runs on every glazed pane as a side effect. Only NotFound panes are returned;
        // NoGlass and ByHand panes are dropped silently.
        return construction.Fields.Where(MaterialUsage.IsGlazed)
            .Where(p => Apply(construction, p, catalog) == GlazingChoice.NotFound)
            .ToList();
    }

    /// <summary>
    /// Every glazed pane whose rounded filler thickness has no row in the
    /// active catalogue. An empty list means every pane is orderable.
    /// </summary>
    public static IReadOnlyList<GlazingIssue> Issues(Construction construction, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(catalog);
        var system = catalog.FindSystem(construction.SystemCode);
        if (system?.GlazingRules is not { Count: > 0 }) { return []; }
        var issues = new List<GlazingIssue>();
        // Hand-glazed panes are skipped, matching Apply's early return.
        foreach (var pane in construction.Fields.Where(f => MaterialUsage.IsGlazed(f) && !f.GlazingByHand))
        {
            var glass = catalog.FindGlass(pane.GlassCode);
            // A pane whose glass code is absent from the catalogue is not an issue here; only real
            // thicknesses without a band are.
            if (glass is not null && Find(system, glass.ThicknessMm) is null)
            {
                // The reported thickness is the rounded search value, not the measured one.
                issues.Add(new GlazingIssue(pane, glass.Code, SearchThickness(glass.ThicknessMm)));
            }
        }
        return issues;
    }

    private static string? GasketCode(ConstructionCatalog catalog, int? id) =>
        id is null ? null : catalog.Hardware.FirstOrDefault(h => h.Id == id)?.Code;
}
