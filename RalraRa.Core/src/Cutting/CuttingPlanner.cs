/*
 * Builds a cutting plan by extracting pieces from the jobs, grouping them by key and optimizing
 * each group separately with its own settings and only the matching offcuts. A group without valid
 * settings is skipped and reported as Cutting_NoSettings. Every too-long piece adds a
 * Cutting_PieceTooLong error, but its group's result is still kept.
 */
using RalraRa.Core.Common;

namespace RalraRa.Core.Cutting;

/// <summary>
/// Задание программы распила: позиция заказа, количество её копий,
/// система и наряд позиции.
/// </summary>
public sealed record CutJob(string OrderNumber, int Position, int Quantity,
    string SystemCode, Bom.BillOfMaterials Bom);

/// <summary>
/// Программа распила: детали группируются по <see cref="CutGroupKey"/>,
/// каждая группа раскладывается <see cref="CuttingOptimizer"/>. Нет
/// настроек группы или деталь слишком длинная — ошибки плана.
/// </summary>
public static class CuttingPlanner
{
    public static CuttingPlan Plan(IEnumerable<CutJob> jobs,
        Func<CutGroupKey, string, CuttingSettings> settingsFor,
        IEnumerable<StockOffcut> stock, CuttingLimits? limits = null)
    {
        ArgumentNullException.ThrowIfNull(settingsFor);
        ArgumentNullException.ThrowIfNull(stock);
        var offcuts = stock.ToList();
        // Sorting by CutGroupKey.Compare sets the order of results by key rather than by where a
        // group first appears in the jobs.
        var groups = CutPieceExtractor.Extract(jobs)
            .GroupBy(p => p.Key)
            .OrderBy(g => g.Key, Comparer<CutGroupKey>.Create(CutGroupKey.Compare))
            .ToList();
        var results = new List<CutGroupResult>();
        var issues = new List<ValidationError>();
        foreach (var group in groups)
        {
            // A GroupBy group always has at least one piece, so First cannot throw, and that
            // piece's SystemCode selects the settings.
            var settings = settingsFor(group.Key, group.First().SystemCode);
            if (settings is null || settings.Validate().Count > 0)
            {
                issues.Add(new ValidationError("Cutting",
                    "Cutting_NoSettings", [group.Key.Code]));
                continue;
            }
            // Offcuts keyed to other groups are never offered to this group's optimizer.
            var groupStock = offcuts.Where(o => o.Key.Equals(group.Key)).ToList();
            var result = CuttingOptimizer.Optimize(group.Key, settings,
                group.Select(p => p.Piece).ToList(), groupStock, limits);
            foreach (var piece in result.TooLong)
                issues.Add(new ValidationError("Cutting",
                    "Cutting_PieceTooLong", [group.Key.Code, piece.LengthMm]));
            results.Add(result);
        }
        return new CuttingPlan(results, issues);
    }
}
