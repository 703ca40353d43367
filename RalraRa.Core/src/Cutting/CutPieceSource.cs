using RalraRa.Core.Bom;

namespace RalraRa.Core.Cutting;

/// <summary>
/// Подготовленная деталь распила (<see cref="CutPiece"/>), привязанная к
/// стратегии резки своей группы (<see cref="CutGroupKey"/>) и к системе.
/// </summary>
public sealed record CutPieceSource(CutGroupKey Key, string SystemCode,
    CutPiece Piece);

/// <summary>
/// Разворачивает наряды на задания программы распила: только погонные
/// (линейные) строки материала, каждая деталь — отдельная единица, даже
/// с одинаковыми размерами и углами.
/// </summary>
public static class CutPieceExtractor
{
    /// <summary>
    /// Порядок сторон, в котором строка с несколькими сторонами распадается
    /// на отдельные детали.
    /// </summary>
    private static readonly MemberSides[] SideOrder =
        [MemberSides.Top, MemberSides.Bottom, MemberSides.Left, MemberSides.Right];

    public static IReadOnlyList<CutPieceSource> Extract(
        IEnumerable<CutJob> jobs)
    {
        ArgumentNullException.ThrowIfNull(jobs);
        var result = new List<CutPieceSource>();
        foreach (var job in jobs)
        {
            // Non-linear lines and lines with no length, quantity or code are dropped before
            // copying, so they never reach a group or the optimizer.
            var lines = job.Bom.Lines.Where(IsLinear).ToList();
            // Copies are numbered from 1 to Quantity and go on the label; a Quantity of zero or
            // less yields no pieces for the job.
            for (var copy = 1; copy <= job.Quantity; copy++)
                foreach (var line in lines)
                {
                    var key = CutGroupKey.Create(
                        KindOf(line.Group), job.SystemCode, line.Code,
                        line.ColorCode);
                    foreach (var side in SplitSides(line))
                    {
                        // Выемка под ручку ставится только на деталь той
                        // стороны, на которой находится ручка.
                        var handle = line.HandleSide != MemberSides.None
                            && line.HandleSide == side
                            ? line.HandleHeightMm : null;
                        var label = new CutPieceLabel(job.OrderNumber,
                            job.Position, copy, job.Quantity, line.Element,
                            line.ElementNo, side, handle, line.PaneNo)
                        { MachiningStartMm = line.MachiningStartMm,
                          MachiningEndMm = line.MachiningEndMm };
                        // The length cannot be null here because IsLinear admits only lines with a
                        // positive length; a missing angle counts as a square 90 degree cut.
                        var piece = new CutPiece(line.LengthMm!.Value,
                            line.AngleStartDeg ?? 90m,
                            line.AngleEndDeg ?? 90m, label);
                        result.Add(new CutPieceSource(key, job.SystemCode,
                            piece));
                    }
                }
        }
        return result;
    }

    /// <summary>
    /// Только погонные группы (профиль/армирование/штапик) с положительной
    /// длиной, положительным количеством и непустым обозначением.
    /// </summary>
    private static bool IsLinear(BomLine line) =>
        line.Group is BomGroup.Profiles or BomGroup.Reinforcement
            or BomGroup.Beads
        && line.LengthMm is > 0 && line.Quantity > 0
        && !string.IsNullOrWhiteSpace(line.Code);

    private static CutMaterialKind KindOf(BomGroup group) => group switch
    {
        BomGroup.Reinforcement => CutMaterialKind.Reinforcement,
        BomGroup.Beads => CutMaterialKind.Bead,
        _ => CutMaterialKind.Profile,
    };

    /// <summary>
    /// Если число сторон строки совпадает с её (округлённым вверх)
    /// количеством и больше одной, строка распадается на отдельные детали
    /// по каждой стороне в порядке <see cref="SideOrder"/>; иначе строка
    /// повторяется столько раз, сколько деталей в ней.
    /// </summary>
    private static IEnumerable<MemberSides> SplitSides(BomLine line)
    {
        // A fractional quantity is rounded up, so 2.3 gives 3 pieces; a whole piece is cut even
        // for a partial need.
        var count = (int)Math.Ceiling(line.Quantity);
        // The split happens only when the side flags match the piece count exactly, for example
        // Top|Bottom with quantity 2 gives one Top and one Bottom piece; Top|Bottom with quantity
        // 3 keeps the combined flags on all three pieces.
        if (System.Numerics.BitOperations.PopCount((uint)line.Sides) == count
            && count > 1)
            return SideOrder.Where(side => line.Sides.HasFlag(side));
        // When the counts differ, every piece carries the full side set, so a handle notch goes
        // only where that set equals HandleSide.
        return Enumerable.Repeat(line.Sides, count);
    }
}
