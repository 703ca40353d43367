/*
 * Builds a customer quote for an order. The totals are calculated under the given VAT terms and
 * turned into customer prices. Those prices are paired with positions loaded from the catalog, and
 * the formatted total lines and extras come from the same prices.
 */
using RalraRa.Core.Orders;
using RalraRa.Core.Pricing;
using RalraRa.Core.Snapshots;
using RalraRa.Reports.Orders;

namespace RalraRa.Reports.Pdf.Quote;

public sealed record QuoteLine(
    PdfPosition Position,
    decimal? UnitPrice,
    decimal? Total);

public sealed record QuoteModel(
    Order Order,
    IReadOnlyList<QuoteLine> Lines,
    OrderTotals Totals,
    CustomerPrices CustomerPrices,
    IReadOnlyList<OrderTotalLine> TotalLines,
    IReadOnlyList<CustomerExtraLine> Extras)
{
    public Currency Currency => Order.Currency;

    public static QuoteModel Build(
        Order order,
        OrderCatalog catalog,
        VatTerms currentVat,
        System.Globalization.CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(order);
        ArgumentNullException.ThrowIfNull(catalog);
        ArgumentNullException.ThrowIfNull(currentVat);
        ArgumentNullException.ThrowIfNull(culture);
        // Только отпускные цены. Ни себестоимости, ни маржи здесь
        // нет структурно: для них нет членов — обратная сторона границы.
        var totals = order.CalculateTotals(currentVat);
        var prices = order.CustomerPrices(totals);
        // Positions are matched to prices.Lines by index, so both sequences must share order and
        // length. An item without a unit material price gets null price and total.
        var lines = PdfPosition.Load(order, catalog).Select((p, i) => p.Item.UnitMaterialPrice is not null
            ? new QuoteLine(p, prices.Lines[i].UnitPrice, prices.Lines[i].Total)
            : new QuoteLine(p, null, null)).ToList();
        // Total lines and extras reuse the same prices object as the lines, so every figure in the
        // quote comes from one calculation.
        return new QuoteModel(order, lines, totals, prices,
            OrderTotalsText.Lines(order, totals, culture, prices), CustomerExtras.Of(order, prices));
    }
}
