using RalraRa.Core.Constructions;

namespace RalraRa.Core.Cutting;

// The settings lookup a cutting plan runs with.
public static partial class CuttingSettingsFactory
{
    /// <summary>
    /// Settings for a cut group from its system in the first catalog that holds it: the system's kerf, trim
    /// and reuse threshold, on <paramref name="stockLengths"/> when given, else on the bar lengths
    /// of the material (the reinforcement's own for reinforcement groups). A system found in no
    /// catalog gives null, which the planner reports.
    /// </summary>
    public static Func<CutGroupKey, string, CuttingSettings> Build(
        IReadOnlyDictionary<string, ConstructionCatalog> catalogs,
        IReadOnlyCollection<decimal>? stockLengths)
    {
        ArgumentNullException.ThrowIfNull(catalogs);
        return (key, systemCode) =>
        {
            var catalog = catalogs.Values.FirstOrDefault(c => c.FindSystem(systemCode) is not null);
            var system = catalog?.FindSystem(systemCode);
            if (system is null)
                return null!;
            var lengths = stockLengths is { Count: > 0 }
                ? stockLengths.Order().ToList()
                : key.Kind == CutMaterialKind.Reinforcement
                    && catalog!.FindReinforcement(key.Code) is { } reinforcement
                    ? reinforcement.StockBarLengthList
                    : system.StockBarLengthList;
            return FromSystem(system, lengths);
        };
    }
}
