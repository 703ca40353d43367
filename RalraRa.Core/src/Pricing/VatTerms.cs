namespace RalraRa.Core.Pricing;

/// <summary>
/// How VAT applies to an order: whether charged, at what rate, and on which side of the
/// prices the total is built.
/// </summary>
public sealed record VatTerms(bool Enabled, decimal RatePercent, VatMode Mode)
{
    /// <summary>No VAT at all.</summary>
    public static VatTerms Off { get; } = new(false, 0m, VatMode.AddedOnTop);
}
