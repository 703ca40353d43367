using System;
using System.Collections.Generic;
using System.Linq;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;

namespace RalraRa.Core.Orders;

/// <summary>
/// One non-window position of an order. The descriptive fields mirror
/// the catalog's <see cref="Catalog.Extra"/> at the time it was added.
/// The two automatic* fields remember what the catalog and the rule
/// computed, so an explicit number typed by the designer is never
/// overwritten.
/// </summary>
public class OrderExtra
{
    /// <summary>
    /// Upper bound of a per-position quantity.
    /// </summary>
    public static readonly decimal MaxQuantity = 1_000_000m;

    public int Id { get; set; }
    public int? OrderId { get; set; }

    /// <summary>
    /// The window position this line belongs to; null — the order's own
    /// list.
    /// </summary>
    public int? OrderItemId { get; set; }

    public int Position { get; set; }

    /// <summary>
    /// Code from the catalog; null for a free, hand-typed line.
    /// </summary>
    public string? Code { get; set; }

    public string Name { get; set; } = string.Empty;
    public ExtraUnit Unit { get; set; }
    public ExtraQuantityRule QuantityRule { get; set; }
    public decimal? Quantity { get; set; }

    /// <summary>
    /// True when the designer typed the quantity; the automatic value
    /// is then kept (<see cref="AutoQuantity"/>) but ignored.
    /// </summary>
    public bool IsQuantityManual { get; set; }

    public decimal? UnitPrice { get; set; }
    public bool IsPriceManual { get; set; }

    /// <summary>
    /// What one unit of this line costs. Carried from the catalog and
    /// overwritten by an explicit value.
    /// </summary>
    public decimal? UnitCost { get; set; }

    /// <summary>
    /// True when the markup from the catalog applies to this line.
    /// </summary>
    public bool AppliesMarkup { get; set; }

    /// <summary>
    /// The quantity the rule computed, whether used or not.
    /// </summary>
    public decimal? AutoQuantity { get; set; }

    /// <summary>
    /// The price the catalog gives, in the order's currency, whether
    /// used or not.
    /// </summary>
    public decimal? CatalogPrice { get; set; }

    /// <summary>
    /// A line the designer prices by hand: no code, a name of their own.
    /// </summary>
    public bool IsFree => Code is null;

    /// <summary>
    /// The charged amount; the calculator's arithmetic — rounded first,
    /// correction afterwards.
    /// </summary>
    public OrderLine Line =>
        new(UnitPrice ?? 0m, Quantity ?? 0m, AppliesMarkup && !IsPriceManual);

    /// <summary>Whether the line has both a quantity and a unit price, so its amount is known.</summary>
    public bool IsCalculated => Quantity is not null && UnitPrice is not null;

    /// <summary>
    /// The known cost — unit cost times quantity. Null while no cost is
    /// recorded.
    /// </summary>
    public decimal? Cost => UnitCost is { } cost && Quantity is { } qty
        ? PriceRounding.Round(cost * qty)
        : null;

    /// <summary>
    /// A line snapshotted from a catalog position.
    /// </summary>
    public static OrderExtra Of(Extra extra)
    {
        ArgumentNullException.ThrowIfNull(extra);
        return new OrderExtra
        {
            Code = extra.Code,
            Name = extra.Name,
            Unit = extra.Unit,
            QuantityRule = extra.QuantityRule,
            AppliesMarkup = extra.AppliesMarkup
        };
    }

    /// <inheritdoc cref="CopyFrom"/>
    public OrderExtra Copy()
    {
        // The automatic numbers are set before CopyFrom so a copy keeps the source's AutoQuantity
        // and CatalogPrice, which CopyFrom itself never touches.
        OrderExtra copy = new() { AutoQuantity = AutoQuantity, CatalogPrice = CatalogPrice };
        copy.CopyFrom(this);
        return copy;
    }

    /// <summary>
    /// Field-by-field copy of the designer's data; the automatic
    /// numbers calculated by the engine are not the designer's and
    /// stay.
    /// </summary>
    public void CopyFrom(OrderExtra source)
    {
        ArgumentNullException.ThrowIfNull(source);
        Position = source.Position;
        // A blank or whitespace code becomes null, which turns the line into a free one; IsFree
        // below already reads this new value.
        Code = string.IsNullOrWhiteSpace(source.Code) ? null : source.Code;
        Name = source.Name.Trim();
        Unit = source.Unit;
        QuantityRule = source.QuantityRule;
        Quantity = source.Quantity;
        // Must run after Code is assigned: a free line has no rule or catalog price to fall back
        // on, so its quantity and price are always treated as typed.
        IsQuantityManual = source.IsQuantityManual || IsFree;
        UnitPrice = source.UnitPrice;
        // Same ordering rule as for the quantity; a copied free line never has its price replaced
        // by Apply.
        IsPriceManual = source.IsPriceManual || IsFree;
        UnitCost = source.UnitCost;
        AppliesMarkup = source.AppliesMarkup;
    }

    /// <summary>
    /// Swaps the line with its neighbour in the list's own order and
    /// renumbers all of it from one; false on an endpoint, a stray line
    /// or direction 0.
    /// </summary>
    public static bool Move(List<OrderExtra> list, OrderExtra line, int direction)
    {
        ArgumentNullException.ThrowIfNull(list);
        // Works on a sorted copy, so the caller's list keeps its element order; only the Position
        // values change.
        List<OrderExtra> ordered = [.. list.OrderBy(e => e.Position)];
        // IndexOf compares references for this class, so a line equal in content but not in the
        // list gives -1.
        int i = ordered.IndexOf(line);
        // Only the sign counts: a direction of 5 still moves one step.
        int j = i + Math.Sign(direction);
        if (i < 0 || direction == 0 || j < 0 || j >= ordered.Count)
        {
            return false;
        }
        (ordered[i], ordered[j]) = (ordered[j], ordered[i]);
        // Renumbering from one also closes gaps and duplicates, e.g. positions 3, 3, 7 become 1,
        // 2, 3 after any successful move.
        for (int n = 0; n < ordered.Count; n++)
        {
            ordered[n].Position = n + 1;
        }
        return true;
    }

    /// <summary>
    /// The field problems; a valid line yields an empty list.
    /// </summary>
    public IReadOnlyList<ValidationError> Validate()
    {
        List<ValidationError> errors = [];
        if (string.IsNullOrWhiteSpace(Name))
        {
            errors.Add(new ValidationError(nameof(Name), "Validation_Required"));
        }
        // Only a typed quantity is checked; an automatic one may be null while the rule can't be
        // computed. A null typed quantity fails the range check.
        if (IsQuantityManual && !(Quantity is >= 0 and <= 1_000_000m))
        {
            errors.Add(new ValidationError(
                nameof(Quantity), "Validation_Range", [0, 1_000_000m]));
        }
        // The null-conditional pattern lets a missing price or cost pass; only a negative number
        // is an error.
        if (UnitPrice is < 0)
        {
            errors.Add(new ValidationError(
                nameof(UnitPrice), "Validation_NotNegative"));
        }
        if (UnitCost is < 0)
        {
            errors.Add(new ValidationError(
                nameof(UnitCost), "Validation_NotNegative"));
        }
        return errors;
    }
}
