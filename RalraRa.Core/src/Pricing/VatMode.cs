namespace RalraRa.Core.Pricing;

/// <summary>
/// How VAT is settled: added on top of the total, or already included in the
/// unit prices.
/// </summary>
public enum VatMode
{
    /// <summary>
    /// The first member, so an unset mode adds VAT on top.
    /// </summary>
    AddedOnTop,
    /// <summary>VAT is included in unit prices.</summary>
    IncludedInPrice,
}
