using RalraRa.Core.Bom;
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;
using RalraRa.Core.Pricing;
using RalraRa.Core.Snapshots;

namespace RalraRa.Core.Cutting;

/// <summary>
/// Turns orders into the jobs of a cutting plan: each position that builds against its order's
/// catalog, with its quantity and bill of materials.
/// </summary>
public static class CuttingRules
{
    /// <summary>
    /// One job per position that builds; positions with a problem are left to
    /// <see cref="PositionCheck.Failures"/>. <paramref name="catalogs"/> is keyed by order number.
    /// </summary>
    public static IEnumerable<CutJob> JobsFor(IEnumerable<Order> orders,
        IReadOnlyDictionary<string, OrderCatalog> catalogs,
        IReadOnlyDictionary<Currency, decimal> ratesToGel)
    {
        ArgumentNullException.ThrowIfNull(orders);
        ArgumentNullException.ThrowIfNull(catalogs);
        var converter = new CurrencyConverter(ratesToGel);
        foreach (var order in orders)
        {
            var catalog = catalogs[order.Number];
            foreach (var item in order.OrderedItems)
            {
                if (PositionCheck.Reasons(item, catalog).Count > 0)
                    continue;
                var construction = item.ReadConstruction();
                var bom = BomCalculator.Calculate(construction, catalog.Catalog,
                    new BomPricing(converter, order.Currency));
                yield return new CutJob(order.Number, item.Position, item.Quantity,
                    construction.SystemCode, bom);
            }
        }
    }
}
