using RalraRa.Core.Orders;
using RalraRa.Core.Pricing;

namespace RalraRa.Core.Payments;

/// <summary>One customer's amount due against the amount they have paid, reported per currency.</summary>
/// <remarks>
/// Currencies never combine: an order's total and its payments are both in that order's currency,
/// so a customer with TL and USD activity gets two balances rather than one summed figure.
/// </remarks>
/// <param name="Currency">The currency every amount below is in.</param>
/// <param name="Due">
/// What the customer has been told to pay — the sum of their quoted, confirmed, in-production and
/// completed orders' totals. Drafts are still being drawn up and cancelled ones are void, so neither counts.
/// </param>
/// <param name="Paid">What has actually been received — the orders' non-void payments.</param>
public sealed record CustomerBalance(Currency Currency, decimal Due, decimal Paid)
{
    /// <summary>Positive when the customer has paid more than is due; negative when money is still owed.</summary>
    public decimal Balance => Paid - Due;

    /// <summary>
    /// The order states whose total the customer is obliged to pay. A draft has no committed total,
    /// and a cancelled order owes nothing regardless of what it cost — either would inflate "owed".
    /// </summary>
    public static bool CountsAsDue(OrderStatus status) => status is OrderStatus.Offer
        or OrderStatus.Confirmed
        or OrderStatus.InProduction
        or OrderStatus.Completed;

    /// <summary>
    /// The balances the given orders give, one line per currency, in a stable order.
    /// </summary>
    /// <remarks>
    /// Each order contributes its total to <c>Due</c> while its status counts, and all of its
    /// counting payments to <c>Paid</c> regardless of status — money received stays received even
    /// after the order is cancelled, and that shortfall, if any, is exactly what the report is for.
    /// </remarks>
    public static IReadOnlyList<CustomerBalance> Of(
        IEnumerable<(OrderStatus Status, Currency Currency, decimal Total, decimal Paid)> orders)
    {
        // A null sequence throws at once rather than when the query is enumerated later.
        ArgumentNullException.ThrowIfNull(orders);

        // Grouping by currency keeps amounts in different currencies apart; a currency whose due
        // and paid both sum to zero is dropped, so a customer with no counting activity gets an
        // empty list.
        return orders
            .GroupBy(o => o.Currency)
            .Select(g => new CustomerBalance(
                g.Key,
                g.Where(o => CountsAsDue(o.Status)).Sum(o => o.Total),
                g.Sum(o => o.Paid)))
            .Where(b => b.Due != 0 || b.Paid != 0)
            .OrderBy(b => b.Currency)
            .ToList();
    }
}
