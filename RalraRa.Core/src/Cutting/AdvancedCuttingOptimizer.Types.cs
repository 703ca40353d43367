/*
 * Holds two immutable records: totals for a cutting plan with a derived waste percentage, and
 * search limits with a shared default instance.
 */
using System;

namespace RalraRa.Core.Cutting;

public sealed record CuttingPlanTotals(
    int NewBars,
    int OffcutsUsed,
    int Pieces,
    decimal MaterialMm,
    decimal WasteMm)
{
    /// <summary>
    /// Zero material yields 0 instead of dividing by zero; for example, 150 waste over 6000
    /// material gives 2.50.
    /// </summary>
    public decimal WastePercent => MaterialMm == 0 ? 0 : decimal.Round(WasteMm * 100m / MaterialMm, 2, MidpointRounding.AwayFromZero);
}


public sealed record CuttingLimits(int MaxPasses = 100, long MaxEvaluations = 5_000_000, double SafetyTimeoutSeconds = 2.0, long MaxPackNodes = 2_000_000)
{
    public static CuttingLimits Default { get; } = new();
}
