/*
 * Holds a payment attempt's outcome, which succeeds exactly when it has no validation errors, and
 * a receipt pairing a payment with its order and resulting balance.
 */
using RalraRa.Core.Common;
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;

namespace RalraRa.Data.Services;

public sealed record PaymentResult(
    OrderPayment? Payment,
    IReadOnlyList<ValidationError> Errors)
{
    public bool Succeeded => Errors.Count == 0;

    /// <summary>
    /// Gives a null payment; called with no errors, it still reports success.
    /// </summary>
    public static PaymentResult Failed(params ValidationError[] errors) => new(null, errors);
}

public sealed record PaymentReceipt(
    OrderPayment Payment,
    Order Order,
    PaymentBalance BalanceAfter)
{
    /// <summary>
    /// Built by the payment from the order's number.
    /// </summary>
    public string ReceiptNumber => Payment.ReceiptNumber(Order.Number);
}
