using System;
using System.Collections.Generic;
using System.Linq;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;
using RalraRa.Core.Pricing;

namespace RalraRa.Core.Orders;

/// <summary>
/// Quantities computed from the constructions, and a line resynchronised
/// against the catalog.
/// </summary>
public static class OrderExtraPricer
{
    /// <summary>
    /// Rounds a quantity to three decimals, halves away from zero.
    /// </summary>
    public static decimal RoundQuantity(decimal quantity) =>
        Math.Round(quantity, 3, MidpointRounding.AwayFromZero);

    /// <summary>
    /// A line's quantity from what is in the positions; null while the
    /// quantity is not computable for one of them.
    /// </summary>
    public static decimal? Quantity(
        ExtraQuantityRule rule, IEnumerable<OrderItem> items, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(catalog);
        // A fixed line counts once per order, whatever the positions and their quantities are.
        if (rule == ExtraQuantityRule.None)
        {
            return 1m;
        }
        decimal sum = default;
        foreach (OrderItem item in items)
        {
            // One uncomputable position makes the whole sum unknown rather than partial.
            if (PerPiece(rule, item, catalog) is not { } part)
            {
                return null;
            }
            // Per-piece value times pieces, e.g. a 1.2 m width on 3 windows adds 3.6.
            sum += part * item.Quantity;
        }
        // With no positions the sum stays 0 and the result is 0, not null.
        return RoundQuantity(sum);
    }

    /// <summary>
    /// Re-syncs the automatic part of a line against the catalog.
    /// </summary>
    public static void Apply(
        OrderExtra line,
        IReadOnlyCollection<OrderItem> items,
        IEnumerable<Extra> extras,
        ConstructionCatalog catalog,
        CurrencyConverter rates,
        Currency currency)
    {
        ArgumentNullException.ThrowIfNull(line);
        ArgumentNullException.ThrowIfNull(extras);
        ArgumentNullException.ThrowIfNull(rates);
        // Cleared first so a free line or a failed lookup leaves no stale automatic numbers.
        line.AutoQuantity = null;
        line.CatalogPrice = null;
        if (line.IsFree)
        {
            return;
        }
        // The first catalog entry with a matching code wins if several match.
        Extra? now = extras.FirstOrDefault(e =>
            ConstructionCatalog.SameCode(e.Code, line.Code));
        if (now is not null)
        {
            line.Name = now.Name;
            line.Unit = now.Unit;
            line.QuantityRule = now.QuantityRule;
            line.AppliesMarkup = now.AppliesMarkup;
            line.CatalogPrice = Convert(now.Price, now.Currency, rates, currency);
            // The catalog cost replaces any cost carried on the line; a null result from Convert
            // clears it.
            line.UnitCost = Convert(now.Cost, now.Currency, rates, currency);
        }
        else
        {
            // The catalog position is gone, so there is no cost to keep.
            line.UnitCost = null;
        }
        // Uses the rule just refreshed from the catalog, so the catalog sync must come before
        // this.
        line.AutoQuantity = Quantity(line.QuantityRule, items, catalog);
        if (!line.IsQuantityManual)
        {
            // Here the quantity may become null when a position can't be measured.
            line.Quantity = line.AutoQuantity;
        }
        if (!line.IsPriceManual)
        {
            line.UnitPrice = line.CatalogPrice;
        }
    }

    private static decimal? Convert(
        decimal? amount, Currency from, CurrencyConverter rates, Currency to)
    {
        // Without both rates the price is unknown rather than wrong; the same currency needs no
        // rate.
        if (amount is not { } value || from != to && (!rates.HasRate(from) || !rates.HasRate(to)))
        {
            return null;
        }
        // Rounded to two decimals after conversion, e.g. 10.005 becomes 10.01.
        return PriceRounding.Round(rates.Convert(new Money(value, from), to).Amount);
    }

    private static decimal? PerPiece(
        ExtraQuantityRule rule, OrderItem item, ConstructionCatalog catalog)
    {
        // A position with any check reason is not measured at all.
        if (PositionCheck.Reasons(item, catalog).Count > 0)
        {
            return null;
        }
        Construction draft = item.ReadConstruction();
        // Millimetres to metres, e.g. 1450 mm gives 1.45.
        decimal width = draft.WidthMm / 1000m;
        decimal height = draft.HeightMm / 1000m;
        return rule switch
        {
            ExtraQuantityRule.Width => width,
            ExtraQuantityRule.Height => height,
            ExtraQuantityRule.Perimeter => draft.OuterPerimeterMm / 1000m,
            ExtraQuantityRule.Area => draft.OuterAreaM2,
            ExtraQuantityRule.PositionCount => 1m,
            _ => ResolveInFields(rule, ConstructionAnalyzer.Analyze(draft, catalog).Geometry)
        };
    }

    /// <summary>
    /// What in the position the two field rules count —
    /// <see cref="ExtraQuantityRule.SashCount"/> and
    /// <see cref="ExtraQuantityRule.SashArea"/> only.
    /// </summary>
    private static decimal? ResolveInFields(ExtraQuantityRule rule, ConstructionGeometry? geometry)
    {
        // No geometry: a rule that would count what is not there does not
        // produce a number.
        List<SashGeometry>? sashes = geometry?.Fields.Select(f => f.Sash).OfType<SashGeometry>().ToList();
        // Null geometry gives null for both rules; a field without a sash is simply not counted.
        return rule switch
        {
            ExtraQuantityRule.SashCount => sashes?.Count,
            ExtraQuantityRule.SashArea => sashes?.Sum(s =>
                (s.OuterShape?.AreaMm2 ?? (s.Outer.Width * s.Outer.Height)) / 1_000_000m),
            _ => throw new ArgumentOutOfRangeException(nameof(rule), rule, null)
        };
    }
}
