namespace RalraRa.Core.Pricing;

/// <summary>
/// A price's currency.
/// </summary>
public enum Currency
{
    /// <summary>
    /// The first member, so an unset currency reads as GEL.
    /// </summary>
    GEL,
    USD,
    EUR,
}
