/*
 * A record that bundles a cutting plan, its order numbers and an optional profile-name lookup.
 */
using RalraRa.Core.Cutting;

namespace RalraRa.Reports.Pdf.Cutting;

public sealed record CuttingCardModel(
    CuttingPlan Plan,
    IReadOnlyList<string> OrderNumbers,
    Func<CutGroupKey, string>? ProfileName = null);
