using RalraRa.Core.Common;
using RalraRa.Core.Orders;

namespace RalraRa.Core.Payments;

/// <summary>
/// The decisions made about a <see cref="OrderPayment"/> and the amount a deposit / schedule line asks for.
/// </summary>
public static class PaymentRules
{
    /// <summary>Largest share of the order total an advance may ask for.</summary>
    public const decimal MaxAdvancePercent = 100m;

    /// <summary>
    /// Whether a payment may be written against an order in <paramref name="status"/>.
    /// </summary>
    /// <remarks>
    /// Payments are written until the order is cancelled, which is the point where money starts
    /// moving back out — a refund, which the shop has to be able to record at that moment. The
    /// quote stage is deliberately open: a deposit logged while the customer has said yes.
    /// </remarks>
    public static IReadOnlyList<ValidationError> CanWrite(OrderStatus status, decimal amount)
    {
        // Only a positive amount is refused on a cancelled order; zero and negative amounts pass,
        // so a refund can still be recorded.
        if (status == OrderStatus.Cancelled && amount > 0m)
        {
            return
            [
                new ValidationError(nameof(OrderPayment.Amount), ValidationMessageKeys.Payment_CancelledOnlyRefund),
            ];
        }

        return [];
    }

    /// <summary>
    /// Whether an order in this status may still change what it is worth — the cue for the
    /// totals to be frozen rather than left to drift as its options and colour are repriced.
    /// </summary>
    public static bool TotalMayChange(OrderStatus status) => OrderStatusRules.IsEditable(status);

    /// <summary>Whether <paramref name="payment"/> may still be changed at all.</summary>
    public static IReadOnlyList<ValidationError> CanChange(OrderPayment payment)
    {
        ArgumentNullException.ThrowIfNull(payment);

        // The voided check comes first, so a receipt that is both voided and printed reports the
        // voided error.
        if (payment.IsVoided)
        {
            return [new ValidationError(nameof(OrderPayment.VoidedAtUtc), ValidationMessageKeys.Payment_IsVoided)];
        }

        if (payment.IsPrinted)
        {
            return [new ValidationError(nameof(OrderPayment.PrintedAtUtc), ValidationMessageKeys.Payment_IsPrinted)];
        }

        return [];
    }

    /// <summary>Whether <paramref name="payment"/> may be deleted — a printed receipt is never deleted.</summary>
    public static IReadOnlyList<ValidationError> CanDelete(OrderPayment payment) => CanChange(payment);

    /// <summary>
    /// Whether <paramref name="payment"/> may be voided. It has to have been printed — a receipt
    /// that was never given can simply be deleted — and the void has to say why.
    /// </summary>
    public static IReadOnlyList<ValidationError> CanVoid(OrderPayment payment, string? reason)
    {
        ArgumentNullException.ThrowIfNull(payment);

        if (payment.IsVoided)
        {
            return [new ValidationError(
                nameof(OrderPayment.VoidedAtUtc), ValidationMessageKeys.Payment_IsVoided)];
        }

        // An unprinted receipt cannot be voided; it is removed through CanDelete instead.
        if (!payment.IsPrinted)
        {
            return [new ValidationError(
                nameof(OrderPayment.PrintedAtUtc), ValidationMessageKeys.Payment_VoidNotPrinted)];
        }

        if (string.IsNullOrWhiteSpace(reason))
        {
            return [new ValidationError(
                nameof(OrderPayment.VoidReason), ValidationMessageKeys.Payment_VoidReasonRequired)];
        }

        // The limit applies to the trimmed reason, the same text that Void stores.
        if (reason.Trim().Length > OrderPayment.VoidReasonMaxLength)
        {
            return
            [
                new ValidationError(
                    nameof(OrderPayment.VoidReason),
                    ValidationMessageKeys.Validation_TooLong,
                    OrderPayment.VoidReasonMaxLength),
            ];
        }

        return [];
    }

    /// <summary>Voids <paramref name="payment"/> as of <paramref name="today"/>, trimming the reason.</summary>
    public static void Void(OrderPayment payment, string reason, DateOnly today, DateTime nowUtc)
    {
        // Void runs the same checks as CanVoid, so callers cannot skip them; any failure throws
        // instead of returning errors.
        var errors = CanVoid(payment, reason);
        if (errors.Count > 0)
        {
            throw new InvalidOperationException($"Payment {payment.Id} cannot be voided.");
        }

        // VoidedOn is the business date and VoidedAtUtc the timestamp; both are set together with
        // UpdatedAtUtc from the same nowUtc.
        payment.VoidedOn = today;
        payment.VoidedAtUtc = nowUtc;
        payment.VoidReason = reason.Trim();
        payment.UpdatedAtUtc = nowUtc;
    }

    /// <summary>An advance / balance line holds at most 100 percent of the order total.</summary>
    /// <remarks>No line asks for "some" of the money — that is a preference, not a number to enter.</remarks>
    public static IReadOnlyList<ValidationError> ValidateAdvancePercent(decimal? percent, string field)
    {
        // A null percent does not match the pattern, so a missing value passes; the bounds 0 and
        // 100 are inclusive.
        if (percent is < 0m or > MaxAdvancePercent)
        {
            return
            [
                new ValidationError(field, ValidationMessageKeys.Validation_Range, 0, MaxAdvancePercent),
            ];
        }

        return [];
    }
}
