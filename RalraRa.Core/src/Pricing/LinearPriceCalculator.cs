namespace RalraRa.Core.Pricing;

/// <summary>
/// Resolves the cost of one profile leg from length, unit and weight.
/// </summary>
/// <remarks>
/// Per-kg requires a weight — without one there is no number to multiply by, and failing
/// loudly beats a leg silently priced at zero.
/// </remarks>
public static class LinearPriceCalculator
{
    /// <summary>The money a leg of <paramref name="lengthMm"/> costs in <paramref name="unit"/>.</summary>
    public static Money PriceForLength(Money unitPrice, PriceUnit unit, decimal weightKgPerM, decimal lengthMm)
    {
        // A negative length is refused before the unit is looked at, so a bad leg throws even when
        // the unit itself is also invalid.
        ArgumentOutOfRangeException.ThrowIfNegative(lengthMm);

        // Prices are per metre or per kilogram per metre, so millimetres become metres first: a
        // 2400 mm leg is 2.4 m.
        decimal meters = lengthMm / 1000m;

        return unit switch
        {
            PriceUnit.PerMetre => unitPrice.Multiply(meters),
            PriceUnit.PerKg => weightKgPerM > 0m
                ? unitPrice.Multiply(weightKgPerM * meters)
                : throw new InvalidOperationException("Price per kg requires a positive weight per metre."),
            _ => throw new ArgumentOutOfRangeException(nameof(unit), unit, null)
        };
    }
}
