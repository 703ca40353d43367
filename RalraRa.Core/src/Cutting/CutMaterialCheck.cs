/*
 * For each cut group in a plan, compares the material's physical data in the catalog each order
 * used with the current catalog, and adds one error per group naming the orders that differ.
 * Physical reduces a material to reinforcement thickness, or to a profile's role, face width and
 * depth.
 */
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;

namespace RalraRa.Core.Cutting;

/// <summary>Detects orders whose catalog data for a cut group's material differs from the current catalog.</summary>
public static class CutMaterialCheck
{
    /// <summary>The differences between the catalogs a plan's orders used and <paramref name="current"/>.</summary>
    public static IReadOnlyList<ValidationError> Differences(
        CuttingPlan plan,
        IReadOnlyDictionary<string, ConstructionCatalog> catalogs,
        ConstructionCatalog current)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(catalogs);
        ArgumentNullException.ThrowIfNull(current);

        var errors = new List<ValidationError>();
        foreach (var group in plan.Groups)
        {
            // Distinct labelled order numbers in ordinal order, so the joined text in the error is
            // stable.
            var numbers = group.Bars.SelectMany(b => b.Pieces)
                .Select(p => p.Piece.Label?.OrderNumber)
                .OfType<string>()
                .Distinct(StringComparer.Ordinal)
                .Order(StringComparer.Ordinal)
                .ToArray();
            var now = Physical(current, group.Key);
            // Orders with no entry in catalogs are skipped; tuples compare by value, and a
            // material absent from both catalogs gives two nulls, which count as equal.
            var changed = numbers.Where(n => catalogs.TryGetValue(n, out var then)
                && !Equals(Physical(then, group.Key), now)).ToList();
            if (changed.Count > 0)
                errors.Add(new ValidationError("Cutting", "Cutting_MaterialDiffers",
                    group.Key.Code, string.Join(", ", changed)));
        }
        return errors;
    }

    private static object? Physical(ConstructionCatalog catalog, CutGroupKey key)
    {
        // Reinforcement is found by code alone, matching keys from Create that carry no system.
        if (key.Kind == CutMaterialKind.Reinforcement)
            return catalog.FindReinforcement(key.Code)?.ThicknessMm;
        var system = catalog.FindSystem(key.SystemCode);
        var profile = system?.Profiles.FirstOrDefault(
            p => ConstructionCatalog.SameCode(p.Code, key.Code));
        return profile is null
            ? null
            : (profile.Role, profile.FaceWidthMm, profile.DepthMm);
    }
}
