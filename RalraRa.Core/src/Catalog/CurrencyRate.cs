using RalraRa.Core.Pricing;

namespace RalraRa.Core.Catalog;

/// <summary>
/// One exchange rate: how many Georgian lari one unit of <see cref="Currency"/> is worth.
/// </summary>
public class CurrencyRate
{
    public int Id { get; set; }
    public Currency Currency { get; set; }
    /// <summary>
    /// Rate in lari per unit: a rate of 2.7 makes 100 units worth 270 lari.
    /// </summary>
    public decimal RateToGel { get; set; }
    public DateTime UpdatedAtUtc { get; set; }
}
