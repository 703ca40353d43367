/*
 * Holds the result of a cutting plan as immutable records: each bar cut from new stock or an
 * existing offcut, each group's result and the whole plan. Every total is computed from the bar
 * lists when read, not stored, so it always matches Bars but is recalculated on each access.
 * CuttingPlan sums group figures, and groups sum bar figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalraRa.Core.Common;

namespace RalraRa.Core.Cutting;

#region Data shapes

/// <summary>
/// A bar counts as an offcut exactly when Offcut is set; RemainderMm, NewOffcutLengthMm and WasteMm
/// are taken as given and not checked against the pieces.
/// </summary>
public sealed record CutBar(
    int Number,
    decimal LengthMm,
    StockOffcut? Offcut,
    IReadOnlyList<PlacedPiece> Pieces,
	decimal RemainderMm,
	decimal? NewOffcutLengthMm,
	decimal WasteMm)
{
    public bool IsOffcut => Offcut is not null;
    public decimal PiecesLengthMm => Pieces.Sum(p => p.Piece.LengthMm);
}

public sealed record StockBarCount(decimal LengthMm, int Count);

public sealed record CutGroupResult(
    CutGroupKey Key,
    CuttingSettings Settings,
    IReadOnlyList<CutBar> Bars,
    IReadOnlyList<CutPiece> TooLong)
{
    public IEnumerable<CutBar> NewBars => Bars.Where(b => !b.IsOffcut);
    public IEnumerable<CutBar> OffcutBars => Bars.Where(b => b.IsOffcut);

    public int NewBarCount => NewBars.Count();
    /// <summary>
    /// Counts new bars per stock length, longest first; for example, bars of 6000, 3000 and 6000
    /// give (6000, 2) then (3000, 1).
    /// </summary>
    public IReadOnlyList<StockBarCount> NewBarsByLength =>
        NewBars.GroupBy(b => b.LengthMm)
               .OrderByDescending(g => g.Key)
               .Select(g => new StockBarCount(g.Key, g.Count()))
               .ToList();
    public int OffcutsUsed => OffcutBars.Count();
    public decimal OffcutsUsedMm => OffcutBars.Sum(b => b.LengthMm);

    public decimal MaterialMm => Bars.Sum(b => b.LengthMm);
    public decimal NewMaterialMm => NewBars.Sum(b => b.LengthMm);
    public decimal PiecesLengthMm => Bars.Sum(b => b.PiecesLengthMm);
    public int PieceCount => Bars.Sum(b => b.Pieces.Count);
    public decimal WasteMm => Bars.Sum(b => b.WasteMm);
    /// <summary>
    /// Returns 0 when no material is used, so there is no division by zero; otherwise it rounds to
    /// two places, so 37 mm of waste in 6000 mm gives 0.62.
    /// </summary>
    public decimal WastePercent => MaterialMm == 0 ? 0m :
        Math.Round(WasteMm * 100m / MaterialMm, 2, MidpointRounding.AwayFromZero);
    public int NewOffcutCount => Bars.Count(b => b.NewOffcutLengthMm is > 0m);
    public decimal NewOffcutsMm => Bars.Sum(b => b.NewOffcutLengthMm ?? 0m);
}

public sealed record CuttingPlan(
    IReadOnlyList<CutGroupResult> Groups,
    IReadOnlyList<ValidationError> Warnings)
{
    /// <summary>
    /// The null-forgiving operator holds because OffcutBars keeps only bars whose Offcut is set.
    /// </summary>
    public IEnumerable<StockOffcut> UsedOffcuts =>
        Groups.SelectMany(g => g.OffcutBars).Select(b => b.Offcut!);

    public IEnumerable<(CutGroupKey Key, decimal LengthMm)> NewOffcuts =>
        Groups.SelectMany(g => g.Bars
            .Where(b => b.NewOffcutLengthMm is > 0m)
            .Select(b => (g.Key, b.NewOffcutLengthMm!.Value)));

    public bool HasTooLongPieces => Groups.Any(g => g.TooLong.Count > 0);

    public CuttingPlanTotals Totals => new(
        NewBars: Groups.Sum(g => g.NewBarCount),
        OffcutsUsed: Groups.Sum(g => g.OffcutsUsed),
        Pieces: Groups.Sum(g => g.PieceCount),
        MaterialMm: Groups.Sum(g => g.MaterialMm),
        WasteMm: Groups.Sum(g => g.WasteMm));
}

#endregion
