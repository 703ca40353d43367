using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;

namespace RalraRa.Core.Cutting;

/// <summary>
/// Фабрика настроек распила: из системы берутся пропил, концевая обрезка
/// и порог повторного использования остатков, к ним — стандартные длины.
/// </summary>
public static partial class CuttingSettingsFactory
{
    /// <summary>Настройки группы из параметров системы и заданных
    /// стандартных длин хлыстов.</summary>
    public static CuttingSettings FromSystem(ProfileSystem system,
        IReadOnlyList<decimal> stockLengthsMm)
    {
        ArgumentNullException.ThrowIfNull(system);
        return new(system.SawKerfMm, system.BarEndTrimMm,
            system.MinReusableOffcutMm, stockLengthsMm);
    }

    /// <summary>Все стандартные длины хлыстов систем и армирований
    /// каталога, без повторов, по возрастанию.</summary>
    public static IReadOnlyList<decimal> AllLengths(ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(catalog);
        // Lengths come from systems and reinforcements together, so a length listed for only one
        // of them is still offered to every group given this list.
        return catalog.Systems.SelectMany(s => s.StockBarLengthList)
            .Concat(catalog.Reinforcements.SelectMany(r => r.StockBarLengthList))
            .Distinct()
            .Order()
            .ToList();
    }
}
