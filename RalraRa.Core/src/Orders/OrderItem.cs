using System.Collections.Generic;
using System.Linq;
using RalraRa.Core.Constructions;

namespace RalraRa.Core.Orders;

/// <summary>
/// One construction of an order: name, quantity, price and the construction itself
/// serialized as JSON.
/// </summary>
public partial class OrderItem
{
    /// <summary>
    /// Maximum length of an item name.
    /// </summary>
    public const int NameMaxLength = 200;

    /// <summary>
    /// Maximum item quantity.
    /// </summary>
    public const int MaxQuantity = 10_000;

    public int Id { get; set; }
    public int OrderId { get; set; }
    public int Position { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Note { get; set; }
    public int Quantity { get; set; } = 1;
    public string ConstructionJson { get; set; } = string.Empty;

    /// <summary>
    /// The position's own list of extra lines.
    /// </summary>
    public List<OrderExtra> Extras { get; set; } = [];

    /// <summary>
    /// The position's lines in the designer's numbering.
    /// </summary>
    public IEnumerable<OrderExtra> OrderedExtras =>
        Extras.OrderBy(e => e.Position);
    public decimal WidthMm { get; set; }
    public decimal HeightMm { get; set; }

    /// <summary>
    /// Material part of the unit price.
    /// </summary>
    public decimal? UnitMaterialPrice { get; set; }

    /// <summary>
    /// Labour part of the unit price.
    /// </summary>
    public decimal? UnitLabourPrice { get; set; }

    /// <summary>
    /// True when the material/labour split of the price is known.
    /// </summary>
    public bool IsPriceComplete { get; set; }
    /// <summary>
    /// A missing part counts as zero here, so UnitPrice alone can't tell whether the price is
    /// known; Cost and HasSalePrice carry that.
    /// </summary>
    public decimal UnitPrice => (UnitMaterialPrice ?? 0m) + (UnitLabourPrice ?? 0m);
    /// <summary>
    /// Unrounded product; OrderLine.Total is the rounded one.
    /// </summary>
    public decimal Total => UnitPrice * Quantity;

    /// <summary>
    /// The position's total while the material price is present and the
    /// split is complete; otherwise null.
    /// </summary>
    public decimal? Cost =>
        UnitMaterialPrice is not null && IsPriceComplete ? Total : null;

    /// <summary>
    /// Whether this position has a price to charge.
    /// </summary>
    public bool HasSalePrice =>
        UnitMaterialPrice is not null && (IsPriceComplete || IsPriceFixed);

    /// <summary>
    /// What the position charges: the fixed unit price without markup when
    /// one is set beside a material price, otherwise the unit price.
    /// </summary>
    public OrderLine Line => UnitMaterialPrice is { } material && FixedUnitPrice is { } bargained
        ? new OrderLine(bargained, Quantity, false)
        : new OrderLine(UnitPrice, Quantity);

    /// <summary>
    /// A hand-entered price overriding the schedule.
    /// </summary>
    public decimal? FixedUnitPrice { get; set; }

    /// <summary>
    /// Picture of the schema for list views.
    /// </summary>
    public byte[]? Thumbnail { get; set; }

    public Construction ReadConstruction() =>
        ConstructionSerializer.Deserialize(ConstructionJson);

    /// <summary>
    /// The width and height are kept beside the JSON so list views needn't deserialize it; set them
    /// only through this method to keep them in step.
    /// </summary>
    public void SetConstruction(Construction construction)
    {
        ConstructionJson = ConstructionSerializer.Serialize(construction);
        WidthMm = construction.WidthMm;
        HeightMm = construction.HeightMm;
    }

    /// <summary>
    /// The copy put into a new order: identity and order membership
    /// belong to the original row and are not carried over.
    /// </summary>
    public OrderItem CopyForNewOrder() =>
        new()
        {
            Position = Position,
            Name = Name,
            Note = Note,
            Quantity = Quantity,
            ConstructionJson = ConstructionJson,
            WidthMm = WidthMm,
            HeightMm = HeightMm,
            Thumbnail = Thumbnail?.ToArray(),
            FixedUnitPrice = FixedUnitPrice,
            Extras = [.. OrderedExtras.Select(e => e.Copy())]
        };
}
