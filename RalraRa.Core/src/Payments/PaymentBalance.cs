using RalraRa.Core.Orders;

namespace RalraRa.Core.Payments;

/// <summary>
/// What is still owed on an order.
/// </summary>
/// <param name="Due">What the order owes — its total, or 0 for a cancelled order.</param>
/// <param name="Paid">Sum of every non-void payment's money in the order's own currency
/// (see <see cref="Of(RalraRa.Core.Orders.OrderStatus,decimal,System.Collections.Generic.IEnumerable{OrderPayment})"/>).</param>
/// <param name="AdvancePaid">The advance share of <paramref name="Paid"/>.</param>
public sealed record PaymentBalance(decimal Due, decimal Paid, decimal AdvancePaid)
{
    /// <summary>
    /// How much is still owed (positive) or overpaid (negative). Kept signed rather than
    /// clamped to zero: an overpaid order's negative remaining is what the
    /// `Overpaid` state reads.
    /// </summary>
    public decimal Remaining => Due - Paid;

    /// <summary>Which of the five states applies — ordered so `Paid` can only be
    /// reached when `Remaining == 0` and `Overpaid` only after it turns negative.</summary>
    public PaymentState State =>
        Due == 0 && Paid == 0
            ? PaymentState.None
            : Paid <= 0 && Due > 0
                ? PaymentState.Unpaid
                : Remaining > 0
                    ? PaymentState.Partial
                    : Remaining == 0
                        ? PaymentState.Paid
                        : PaymentState.Overpaid;

    /// <summary>Whether something is still owed.</summary>
    public bool HasDebt => Remaining > 0;

    /// <summary>
    /// Whether an order sitting at <paramref name="status"/> with the given money is still a
    /// debt, without materialising the payment rows the
    /// <see cref="Of(OrderStatus,decimal,IEnumerable{OrderPayment})"/> overload needs.
    /// </summary>
    public static bool IsDebt(OrderStatus status, decimal total, decimal paid) =>
        CustomerBalance.CountsAsDue(status) && total - paid > 0;

    /// <summary>Money an order's status says is due: a cancelled order
    /// owes nothing, and everything else owes its total.</summary>
    public static decimal DueOf(OrderStatus status, decimal total) =>
        status == OrderStatus.Cancelled ? 0m : total;

    /// <summary>
    /// Builds the balance from the order's status and total and its payment rows.
    /// Accepts the full list and filters void rows itself, so callers never pre-exclude.
    /// </summary>
    public static PaymentBalance Of(OrderStatus status, decimal total, IEnumerable<OrderPayment> payments)
    {
        // Only payments is checked here; status and total are plain values.
        ArgumentNullException.ThrowIfNull(payments);

        // The list is materialised once because it is enumerated twice below; void rows are
        // dropped here so every caller gets the same rule.
        var countPayments = payments.Where(p => p.Counts).ToList();

        // Paid sums OrderAmount, the stored order-currency share, never Amount, so mixed-currency
        // payments add up. Refunds are negative and lower Paid.
        return new PaymentBalance(
            Due: DueOf(status, total),
            Paid: countPayments.Sum(p => p.OrderAmount),
            AdvancePaid: countPayments.Where(p => p.IsAdvance).Sum(p => p.OrderAmount));
    }

    /// <summary>
    /// Convenience over the full <paramref name="order"/> row, saving the caller pulling
    /// two values out by hand.
    /// </summary>
    public static PaymentBalance Of(Order order, IEnumerable<OrderPayment> payments)
    {
        ArgumentNullException.ThrowIfNull(order);

        // The total comes from TotalAmount as stored; a cancelled order still gets a Due of 0
        // through DueOf.
        return Of(order.Status, order.TotalAmount, payments);
    }

    /// <summary>
    /// Balance with <paramref name="payment"/> added as though it had been entered; when
    /// it already has an <c>Id</c>, the existing row with that id is left out first, so a
    /// correction replaces the row rather than counting it twice.
    /// </summary>
    public static PaymentBalance After(Order order, IEnumerable<OrderPayment> payments, OrderPayment payment)
    {
        ArgumentNullException.ThrowIfNull(payment);

        // An Id of 0 marks a payment not yet saved, so nothing is excluded. Otherwise the saved
        // row with the same Id is swapped for the edited one instead of being counted twice.
        var rest = payments.Where(p => payment.Id == 0 || p.Id != payment.Id);

        // After has no null check on order or payments; Of checks order, and a null payments
        // throws when rest is enumerated.
        return Of(order, rest.Append(payment));
    }

    /// <summary>The advance a <paramref name="percent"/> of the due amount asks for, rounded
    /// exactly as a typed payment is (<see cref="RalraRa.Core.Orders.PriceRounding"/>) so
    /// the pre-filled value and a hand-typed one read the same.</summary>
    public decimal ExpectedAdvance(decimal percent) => AdvanceOf(Due, percent);

    /// <summary>The advance a percentage asks for of any amount — the same rounding as
    /// <see cref="ExpectedAdvance"/>.</summary>
    public static decimal AdvanceOf(decimal amount, decimal percent)
        => PriceRounding.Round(amount * percent / 100m);
}
