/*
 * Tests payments on an order and the resulting balances. Paid builds a GEL payment from a checked
 * PaymentInput. PaymentRules decides whether a payment may be written, changed, deleted or voided.
 * Printing locks a receipt, and voiding needs both a print and a reason. PaymentBalance sums an
 * order's counted payments against its total. CustomerBalance groups a customer's orders by
 * currency.
 */
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Core.Pricing;

namespace RalraRa.Tests.Core;

/// <summary>Payments written, printed, voided; the order's and the customer's balance.</summary>
public class PaymentTests
{
    private static readonly DateOnly Day = new(2025, 3, 10);

    /// <summary>
    /// The input carries a blank note and must validate without errors before Apply copies it onto
    /// the payment for a GEL order.
    /// </summary>
    private static OrderPayment Paid(decimal amount, Currency currency = Currency.GEL, decimal? rate = null, bool advance = false)
    {
        var payment = new OrderPayment();
        var input = new PaymentInput(Day, amount, currency, rate, PaymentMethod.Cash, advance, "  ");
        Assert.Empty(input.Validate(Currency.GEL));
        payment.Apply(input, Currency.GEL);
        return payment;
    }

    [Fact]
    public void The_balance_counts_converted_advances_and_refunds_but_not_voided_receipts()
    {
        var advance = Paid(100m, advance: true);
        var dollars = Paid(50m, Currency.USD, 2.7m);
        var refund = Paid(-20m);
        var voided = Paid(500m);
        voided.PrintedAtUtc = DateTime.UtcNow;
        // The receipt is marked printed first, because an unprinted one cannot be voided.
        PaymentRules.Void(voided, " wrong order ", Day, DateTime.UtcNow);

        // 50 USD at a rate of 2.7 comes to 135 GEL on the order.
        Assert.Equal(135m, dollars.OrderAmount);
        // The blank note is stored as null.
        Assert.Null(advance.Note);
        var balance = PaymentBalance.Of(OrderStatus.Confirmed, 400m, [advance, dollars, refund, voided]);
        // 100 + 135 − 20 = 215 paid, with the voided 500 left out. 400 − 215 = 185 remains, so the
        // state is Partial.
        Assert.Equal((215m, 100m, 185m, PaymentState.Partial), (balance.Paid, balance.AdvancePaid, balance.Remaining, balance.State));
        // A cancelled order owes nothing; what was received is now to be returned.
        Assert.Equal(PaymentState.Overpaid, PaymentBalance.Of(OrderStatus.Cancelled, 400m, [advance]).State);
        // 12.5 % of the 400 total is an expected advance of 50.
        Assert.Equal(50m, balance.ExpectedAdvance(12.5m));
    }

    [Fact]
    public void Printed_and_voided_receipts_are_locked()
    {
        var payment = Paid(100m);
        Assert.True(payment.IsChangeable);
        Assert.Equal("Payment_VoidNotPrinted", Assert.Single(PaymentRules.CanVoid(payment, "x")).MessageKey);

        payment.PrintedAtUtc = DateTime.UtcNow;
        // A printed receipt can no longer be deleted, and a blank void reason is refused.
        Assert.Equal("Payment_IsPrinted", Assert.Single(PaymentRules.CanDelete(payment)).MessageKey);
        Assert.Equal("Payment_VoidReasonRequired", Assert.Single(PaymentRules.CanVoid(payment, " ")).MessageKey);

        PaymentRules.Void(payment, " duplicate ", Day, DateTime.UtcNow);
        // The reason is stored trimmed, and the voided payment no longer counts.
        Assert.Equal(("duplicate", false), (payment.VoidReason, payment.Counts));
        Assert.Equal("Payment_IsVoided", Assert.Single(PaymentRules.CanChange(payment)).MessageKey);
        // Voiding twice throws instead of returning errors.
        Assert.Throws<InvalidOperationException>(() => PaymentRules.Void(payment, "again", Day, DateTime.UtcNow));
    }

    [Fact]
    public void A_cancelled_order_takes_refunds_only_and_inputs_are_checked()
    {
        // A cancelled order accepts only negative amounts, that is refunds. An offer accepts a
        // positive one.
        Assert.Equal("Payment_CancelledOnlyRefund", Assert.Single(PaymentRules.CanWrite(OrderStatus.Cancelled, 10m)).MessageKey);
        Assert.Empty(PaymentRules.CanWrite(OrderStatus.Cancelled, -10m));
        Assert.Empty(PaymentRules.CanWrite(OrderStatus.Offer, 10m));

        Assert.Equal("Payment_RateRequired", Assert.Single(
            new PaymentInput(Day, 10m, Currency.USD, null, PaymentMethod.Cash, false, null).Validate(Currency.GEL)).MessageKey);
        Assert.Equal("Payment_AmountInvalid", Assert.Single(
            new PaymentInput(Day, 10.005m, Currency.GEL, null, PaymentMethod.Cash, false, null).Validate(Currency.GEL)).MessageKey);
    }

    [Fact]
    public void A_customer_balance_keeps_currencies_apart_and_skips_drafts()
    {
        // Each tuple is status, currency, order total and amount paid.
        var balances = CustomerBalance.Of([
            (OrderStatus.Offer, Currency.GEL, 300m, 100m),
            (OrderStatus.Draft, Currency.GEL, 900m, 0m),
            (OrderStatus.Completed, Currency.GEL, 150m, 0m),
            (OrderStatus.Cancelled, Currency.USD, 500m, 50m),
            (OrderStatus.Completed, Currency.EUR, 200m, 200m),
        ]);
        Assert.Equal(3, balances.Count);
        // GEL: the offer's 300 plus the completed 150 make 450 due, while the draft's 900 is
        // skipped. With 100 paid, the balance is 100 − 450 = −350.
        Assert.Equal((450m, 100m, -350m), (balances[0].Due, balances[0].Paid, balances[0].Balance));
        // The cancelled USD order owes nothing but keeps the 50 it was paid.
        Assert.Equal((Currency.USD, 0m, 50m), (balances[1].Currency, balances[1].Due, balances[1].Paid));
        Assert.Equal((Currency.EUR, 0m), (balances[2].Currency, balances[2].Balance));
    }

    [Fact]
    public void An_unpaid_completed_order_is_a_debt()
        => Assert.True(PaymentBalance.IsDebt(OrderStatus.Completed, 150m, 100m));
}
