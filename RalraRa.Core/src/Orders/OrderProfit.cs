using RalraRa.Core.Pricing;

namespace RalraRa.Core.Orders;

/// <summary>
/// The positions of an order, each with what it cost and what revenue it brought in.
/// </summary>
public sealed record OrderProfit(
    IReadOnlyList<ProfitLine> Items,
    IReadOnlyList<ProfitLine> Extras,
    ProfitLine Total)
{
    /// <summary>
    /// Splits the order's net revenue over its items and extras by their invoiceable price; the
    /// total line carries the whole net revenue and the summed cost.
    /// </summary>
    public static OrderProfit Calculate(Order order, OrderTotals totals)
    {
        ArgumentNullException.ThrowIfNull(order);
        ArgumentNullException.ThrowIfNull(totals);

        var items = order.OrderedItems.ToList();

        // In order: items, then the extras.
        var costs = items.Select(i => i.Cost)
            .Concat(order.AllExtras.Select(e => e.Cost))
            .ToList();

        var included = totals.Vat.Mode == VatMode.IncludedInPrice;
        // With VAT included in the price, the VAT is taken off so revenue is always net.
        var net = included ? totals.Net - totals.VatAmount : totals.Net;

        // The invoiceable price of each position, and the total they add up
        // to. Each position takes the part of the net total its price makes up.
        // The shares are rounded cumulatively, so each takes what the previous
        // one's rounding left and they always add up to the net total.
        var basis = order.CustomerPrices(totals).Lines.Select(l => l.Total).ToList();
        var sum = basis.Sum();

        var lines = new List<ProfitLine>();
        decimal before = 0;
        decimal rounded = 0;
        for (var i = 0; i < basis.Count; i++)
        {
            before += basis[i];
            // Example: net 100 over prices 1, 1, 1 gives cumulative 33.33, 66.67, 100, so the
            // shares are 33.33, 33.34, 33.33. A zero price sum gives every position zero.
            var at = sum == 0 ? 0 : PriceRounding.Round(net * before / sum);
            // Pairs price line i with cost i, so the customer price lines must come in the same
            // order as items then extras.
            lines.Add(new ProfitLine(at - rounded, costs[i]));
            rounded = at;
        }

        var positions = lines.Take(items.Count).ToList();
        var extras = lines.Skip(items.Count).ToList();

        var revenue = net;
        // One unknown cost leaves the whole order's cost unknown, rather than understated.
        var cost = costs.Contains(null) ? (decimal?)null : costs.Sum();

        return new OrderProfit(positions, extras, new ProfitLine(revenue, cost));
    }
}
