using RalraRa.Core.Catalog;
using RalraRa.Core.Orders;
using RalraRa.Reports.Bom;

namespace RalraRa.Reports.Orders;

/// <summary>One customer-facing extra line on the order confirmation.</summary>
/// <param name="Position">The attached item's position ("1. Otvor") — null for order-level extras
/// (carry-over, delivery, …), which the view shows as "Order".</param>
/// <param name="UnitPrice">null for an extra that is not calculated.</param>
/// <param name="Total">null for an extra that is not calculated.</param>
public sealed record CustomerExtraLine(
    string Name,
    string? Position,
    ExtraUnit Unit,
    decimal? Quantity,
    decimal? UnitPrice,
    decimal? Total)
{
    /// <summary>The Position-column text — an order-level extra gets the "Order" label.</summary>
    public string PositionText(BomText text)
    {
        ArgumentNullException.ThrowIfNull(text);
        // An extra with no owning item has a null Position, so it falls back to the "Order" label
        // from the report texts.
        return Position ?? text["Order_ExtraOwnerOrder"];
    }

    /// <summary>The extra's unit as text — "" for a carry-over, which is priced whole.</summary>
    public string UnitText(BomText text)
    {
        ArgumentNullException.ThrowIfNull(text);
        return Unit == ExtraUnit.Fixed ? string.Empty : text.Enum(Unit);
    }
}

/// <summary>Pairs an order's extras with the customer price sheet's lines (same order).</summary>
public static class CustomerExtras
{
    /// <summary>
    /// The price sheet lists every item first and then the extras in this same order: item-attached
    /// extras by ordered item, then order-level extras by Position.
    /// </summary>
    public static IReadOnlyList<CustomerExtraLine> Of(Order order, CustomerPrices prices)
    {
        ArgumentNullException.ThrowIfNull(order);
        ArgumentNullException.ThrowIfNull(prices);
        // TrimEnd drops the trailing space when an item's Name is empty, so "3. " prints as "3.".
        var owners = order.OrderedItems
            .SelectMany(i => i.OrderedExtras.Select(e => (extra: e, owner: $"{i.Position}. {i.Name}".TrimEnd())))
            .Concat(order.Extras.OrderBy(e => e.Position).Select(e => (extra: e, owner: (string?)null)));
        return owners
            .Zip(prices.Lines.Skip(order.Items.Count), (line, price) => new CustomerExtraLine(
                line.extra.Name, line.owner, line.extra.Unit, line.extra.Quantity,
                line.extra.IsCalculated ? price.UnitPrice : null,
                line.extra.IsCalculated ? price.Total : null))
            .ToList();
    }
}
