using System.Globalization;
using RalraRa.Core.Orders;
using RalraRa.Core.Pricing;
using RalraRa.Reports.Bom;

namespace RalraRa.Reports.Orders;

/// <summary>One row of <see cref="OrderTotalsText.Lines"/> — what the screen and the PDF both print.</summary>
public sealed record OrderTotalLine(string Label, decimal Amount, bool IsGrand = false);

/// <summary>The order print's totals breakdown (Discount → Markup → VAT), in the given culture.</summary>
public static class OrderTotalsText
{
    /// <summary>
    /// The totals breakdown lines: Discount (omitted at 0) → Markup (omitted at 0) → VAT:
    /// without VAT a single Total at <paramref name="totals"/>'Total; with VAT in
    /// addition mode Net → VAT line → Total; with VAT included just
    /// Total, no Net, and the VAT line is informational. When a <paramref name="customer"/> sheet is
    /// given (the customer-facing order confirmation), the subtotal lines come from its prices instead:
    /// Subtotal (items + extras) → Discount → Total. The labels are "Order_*" keys of the report
    /// texts; numbers follow the same culture ("0.##" rates). Shared by the screen and the PDF so they match.
    /// </summary>
    public static IReadOnlyList<OrderTotalLine> Lines(
        Order order, OrderTotals totals, CultureInfo culture, CustomerPrices? customer = null)
    {
        ArgumentNullException.ThrowIfNull(order);
        ArgumentNullException.ThrowIfNull(totals);
        var text = new BomText(culture);
        var lines = new List<OrderTotalLine>();
        const string rateFormat = "0.##";
        // Rates print with at most two decimals in the given culture, for example 21.5 as "21,5"
        // in a comma-decimal culture and 20 as "20".
        string InCulture(decimal value) => value.ToString(rateFormat, culture);
        // The subtotal rows come from either the customer sheet or the internal lines, but the
        // discount and VAT rows below always come from totals.
        if (customer is not null) AddCustomerSubtotal(lines, order, customer, text);
        else AddInternalSubtotal(lines, order, totals, text, InCulture);
        if (totals.Discount != 0m)
        {
            var label = order.DiscountKind == DiscountKind.Percent
                ? text.Format("Order_DiscountPercentLine", InCulture(order.DiscountValue))
                : text["Order_DiscountFixedLine"];
            // The discount is shown negated, so the amounts read as deductions from the subtotal.
            lines.Add(new OrderTotalLine(label, -totals.Discount));
        }
        // A VAT setting that is enabled but has a rate of zero or less prints like no VAT: a
        // single grand Total and no VAT line.
        if (!totals.Vat.Enabled || totals.Vat.RatePercent <= 0m)
            lines.Add(new OrderTotalLine(text["Order_Total"], totals.Total, IsGrand: true));
        else if (totals.Vat.Mode == VatMode.AddedOnTop)
        {
            lines.Add(new OrderTotalLine(text["Order_Net"], totals.Net));
            lines.Add(new OrderTotalLine(text.Format("Order_VatAdded", InCulture(totals.Vat.RatePercent)), totals.VatAmount));
            lines.Add(new OrderTotalLine(text["Order_Total"], totals.Total, IsGrand: true));
        }
        else
        {
            // With VAT included, Total is the grand line and the VAT row follows it only as
            // information, not as an addend.
            lines.Add(new OrderTotalLine(text["Order_Total"], totals.Total, IsGrand: true));
            lines.Add(new OrderTotalLine(text.Format("Order_VatIncluded", InCulture(totals.Vat.RatePercent)), totals.VatAmount));
        }
        return lines;
    }

    // The customer lines sum the (already rounded) price sheet, not the order, so the rows add up
    // exactly. The items' and extras' subtotals appear only when the order has both
    // (otherwise they would just repeat the Subtotal line).
    private static void AddCustomerSubtotal(
        List<OrderTotalLine> lines, Order order, CustomerPrices customer, BomText text)
    {
        // The first Items.Count sheet lines are the items and the rest are the extras, matching
        // the split used in CustomerExtras.Of.
        var items = customer.Lines.Take(order.Items.Count).Sum(l => l.Total);
        var extras = customer.Lines.Skip(order.Items.Count).Sum(l => l.Total);
        // With only items or only extras, either split would equal the Subtotal line, so both are
        // shown only when each side is present.
        if (order.Items.Count > 0 && order.AllExtras.Any())
        {
            lines.Add(new OrderTotalLine(text["Order_SubtotalItems"], items));
            lines.Add(new OrderTotalLine(text["Order_SubtotalExtras"], extras));
        }
        lines.Add(new OrderTotalLine(text["Order_Subtotal"], items + extras));
    }

    // When every line carries the markup and there are no extras: Subtotal → Markup. Otherwise
    // separate runs, each only when non-empty: marked-up items → marked-up extras → Markup →
    // fixed items → fixed extras → Subtotal (after markup).
    private static void AddInternalSubtotal(
        List<OrderTotalLine> lines, Order order, OrderTotals totals, BomText text, Func<decimal, string> percent)
    {
        var markupLine = new OrderTotalLine(text.Format("Order_MarkupLine", percent(order.MarkupPercent)), totals.Markup);
        // A single Subtotal followed by Markup is enough only when every line carries markup and
        // there are no extras; otherwise markup would seem to apply to rows it does not.
        if (order.Lines.All(l => l.HasMarkup) && !order.AllExtras.Any())
        {
            lines.Add(new OrderTotalLine(text["Order_Subtotal"], totals.Subtotal));
            if (totals.Markup != 0m) lines.Add(markupLine);
            return;
        }
        void AddRun(string key, IEnumerable<OrderLine> source)
        {
            var run = source.ToList();
            if (run.Count > 0) lines.Add(new OrderTotalLine(text[key], run.Sum(l => l.Total)));
        }
        AddRun("Order_SubtotalCalculated", order.OrderedItems.Select(i => i.Line).Where(l => l.HasMarkup));
        AddRun("Order_SubtotalExtrasMarkup", order.AllExtras.Select(e => e.Line).Where(l => l.HasMarkup));
        // Markup sits between the marked-up runs and the fixed runs, so it visibly applies only to
        // the rows above it.
        if (totals.Markup != 0m) lines.Add(markupLine);
        AddRun("Order_SubtotalFixed", order.OrderedItems.Select(i => i.Line).Where(l => !l.HasMarkup));
        AddRun("Order_SubtotalExtras", order.AllExtras.Select(e => e.Line).Where(l => !l.HasMarkup));
        // The closing Subtotal is the after-markup amount, which the discount and VAT rows then
        // build on.
        lines.Add(new OrderTotalLine(text["Order_Subtotal"], totals.AfterMarkup));
    }
}
