/*
 * Immutable records that carry a profit report's figures, each keyed by currency and holding
 * either a ProfitSum or due and paid amounts, plus a record pairing an order with its payments.
 */
namespace RalraRa.Core.Profit;

public sealed record ProfitCurrencyTotal(Pricing.Currency Currency, ProfitSum Sum);

public sealed record ProfitCustomerTotal(
    int CustomerId,
    string CustomerName,
    Pricing.Currency Currency,
    ProfitSum Sum);

public sealed record ProfitSystemTotal(
    ProfitSystemKey System,
    Pricing.Currency Currency,
    ProfitSum Sum);

public sealed record ProfitMonth(
    DateOnly Month,
    Pricing.Currency Currency,
    ProfitSum Sum,
    decimal PaymentsNet);

public sealed record ProfitDebtRow(
    int OrderId,
    string Number,
    string CustomerName,
    Pricing.Currency Currency,
    Orders.OrderStatus Status,
    decimal Due,
    decimal Paid)
{
    /// <summary>
    /// Computed on every read rather than stored, so it always follows Due and Paid; overpayment
    /// goes negative, e.g. Due 100 and Paid 120 give -20.
    /// </summary>
    public decimal Remaining => Due - Paid;
}

public sealed record ProfitDebtTotal(Pricing.Currency Currency, decimal Remaining, int Orders);

public sealed record ProfitReportOrder(
    Orders.Order Order,
    IReadOnlyList<Payments.OrderPayment> Payments);
