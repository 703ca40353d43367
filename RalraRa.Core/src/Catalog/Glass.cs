using RalraRa.Core.Common;
using RalraRa.Core.Pricing;

namespace RalraRa.Core.Catalog;

/// <summary>A glass pack of the catalog.</summary>
public class Glass : ICatalogMaterial
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;

    public string? Formula { get; set; }
    public decimal ThicknessMm { get; set; }
    public Money PricePerM2 { get; set; }
    public decimal MinBillableAreaM2 { get; set; }

    public ShapedGlassBilling ShapedBilling { get; set; }
    public decimal ShapedSurchargePercent { get; set; }

    /// <summary>The area to bill for one unit of this glass, floored at <see cref="MinBillableAreaM2"/>.</summary>
    /// <remarks><paramref name="shapedAreaM2"/> is only consulted when <see cref="ShapedBilling"/> is <see cref="ShapedGlassBilling.RealArea"/>.</remarks>
    public decimal BillableAreaM2(decimal widthMm, decimal heightMm, decimal? shapedAreaM2)
    {
        // A shaped area is used only with RealArea and a value given; otherwise the bounding
        // rectangle is billed, e.g. 800 × 1200 mm → 0.96 m².
        var area = ShapedBilling == ShapedGlassBilling.RealArea && shapedAreaM2 is { } shaped
            ? shaped
            : widthMm * heightMm / 1_000_000m;

        // With a minimum of 1 m², that 0.96 m² is billed as 1 m².
        return Math.Max(area, MinBillableAreaM2);
    }

    public bool IsArchived { get; set; }
}
