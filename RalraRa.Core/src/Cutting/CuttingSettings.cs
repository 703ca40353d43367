/*
 * Holds the kerf, end trim, reusable offcut and stock lengths used for cutting, and reports which
 * of these values can't be used.
 */
using RalraRa.Core.Common;
using RalraRa.Core.Defaults;

namespace RalraRa.Core.Cutting;

/// <summary>Cutting assumptions. Lengths are millimetres.</summary>
public sealed record CuttingSettings(
    decimal SawKerfMm,
    decimal BarEndTrimMm,
    decimal MinReusableOffcutMm,
    IReadOnlyList<decimal> StockLengthsMm)
{
    /// <summary>What remains of a stock bar after both trimmed ends.</summary>
    public decimal UsableLength(decimal barLengthMm) => barLengthMm - 2m * BarEndTrimMm;

    /// <summary>The findings, in stable order.</summary>
    public IReadOnlyList<ValidationError> Validate()
    {
        var errors = new List<ValidationError>();
        // Each check adds its own error, so several faults are all reported, in this fixed order.
        if (SawKerfMm < 0)
            errors.Add(new ValidationError(nameof(SawKerfMm), "Validation_NotNegative"));
        if (BarEndTrimMm < 0)
            errors.Add(new ValidationError(nameof(BarEndTrimMm), "Validation_NotNegative"));
        if (MinReusableOffcutMm < 0)
            errors.Add(new ValidationError(nameof(MinReusableOffcutMm), "Validation_NotNegative"));
        // A stock length fails when its two end trims leave nothing: with a 10 mm trim, a 20 mm
        // bar leaves 0 and fails, while a 6000 mm bar leaves 5980.
        if (StockLengthsMm.Count == 0 || StockLengthsMm.Any(l => UsableLength(l) <= 0))
            errors.Add(new ValidationError(nameof(StockLengthsMm), "Cutting_NoStockLength"));
        return errors;
    }
}
