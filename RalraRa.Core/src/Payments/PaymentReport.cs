using RalraRa.Core.Orders;
using RalraRa.Core.Pricing;

namespace RalraRa.Core.Payments;

/// <summary>One payment with the order it belongs to — the shape the payment report is printed from.</summary>
/// <param name="OrderCurrency">Kept beside the payment's own currency so a mismatch can be seen rather than hidden.</param>
public sealed record PaymentReportRow(
    OrderPayment Payment,
    string OrderNumber,
    string CustomerName,
    Currency OrderCurrency,
    OrderStatus OrderStatus)
{
    /// <summary>The number the payment carries and would be printed with.</summary>
    public string ReceiptNumber => Payment.ReceiptNumber(OrderNumber);
}

/// <summary>
/// How much moved in one <see cref="Currency"/> through one <see cref="PaymentMethod"/> — the line
/// that turns a stack of receipts into the report the shop reconciles against.
/// </summary>
/// <param name="Method"><c>null</c> for the currency's combined line.</param>
/// <param name="Received">Money in — positive amounts.</param>
/// <param name="Refunded">Money out — negative (or zero) amounts, shown as received.</param>
/// <param name="Count">Receipts the line is made of, refunds included.</param>
public sealed record PaymentTotal(
    Currency Currency,
    PaymentMethod? Method,
    decimal Received,
    decimal Refunded,
    int Count)
{
    /// <summary>What the line comes to once refunds are taken off the money received.</summary>
    public decimal Net => Received + Refunded;
}

/// <summary>Ways of drawing the payment ledger up for reporting.</summary>
public static class PaymentReport
{
    /// <summary>
    /// The countable payments totalled by currency and then by method, with a combined line per
    /// currency, in a stable order: currency, then method, then the combined line last.
    /// </summary>
    /// <remarks>
    /// Voided receipts are left out — they were never money paid or received, and a report that
    /// counted them would disagree with every balance and with what was actually banked.
    /// </remarks>
    public static IReadOnlyList<PaymentTotal> Totals(IEnumerable<OrderPayment> payments)
    {
        ArgumentNullException.ThrowIfNull(payments);

        // Filtering once here means every method line and the combined line see the same set, so
        // each combined line equals the sum of that currency's method lines.
        var counting = payments.Where(p => p.Counts).ToList();

        var totals = new List<PaymentTotal>();
        // Currencies with no countable payments produce no lines at all, and an empty input gives
        // an empty list.
        foreach (var currency in counting.GroupBy(p => p.Currency).OrderBy(g => g.Key))
        {
            totals.AddRange(currency
                .GroupBy(p => p.Method)
                .OrderBy(g => g.Key)
                .Select(g => Total(currency.Key, g.Key, g.ToList())));

            // The combined line comes after the method lines, and its Count covers every counting
            // receipt in that currency.
            totals.Add(Total(currency.Key, method: null, currency.ToList()));
        }

        return totals;
    }

    /// <summary>
    /// Refund amounts are summed as they are stored, so Net is received plus refunded; for example
    /// 1000 received and -200 refunded gives a Net of 800.
    /// </summary>
    private static PaymentTotal Total(
        Currency currency, PaymentMethod? method, IReadOnlyList<OrderPayment> payments) =>
        new(
            currency,
            method,
            Received: payments.Where(p => !p.IsRefund).Sum(p => p.Amount),
            Refunded: payments.Where(p => p.IsRefund).Sum(p => p.Amount),
            Count: payments.Count);
}
