using RalraRa.Core.Pricing;

namespace RalraRa.Core.Catalog;

/// <summary>
/// A reinforcement insert that runs inside a profile's channel.
/// </summary>
public class Reinforcement : ICatalogMaterial
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;

    public decimal ThicknessMm { get; set; }
    public decimal WeightKgPerM { get; set; }

    public Money Price { get; set; }
    public PriceUnit PriceUnit { get; set; }

    /// <summary>Deducted at the ends of a reinforcement piece.</summary>
    public decimal EndDeductionMm { get; set; }

    /// <summary>The bar lengths this reinforcement is cut from.</summary>
    public IReadOnlyList<decimal> StockBarLengthList => RalraRa.Core.Cutting.StockLengths.Parse(StockBarLengths);

    /// <summary>
    /// Parsed on each read of StockBarLengthList, like ProfileSystem.StockBarLengths.
    /// </summary>
    public string StockBarLengths { get; set; } = RalraRa.Core.Cutting.StockLengths.Default;

    public bool IsArchived { get; set; }
}
