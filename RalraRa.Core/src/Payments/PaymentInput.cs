using RalraRa.Core.Common;
using RalraRa.Core.Orders;
using RalraRa.Core.Pricing;

namespace RalraRa.Core.Payments;

/// <summary>
/// What the clerk enters for a payment — the payment's own form rules, used both for a
/// new payment and for correcting one.
/// Validated in the currency it was paid in, then converted to the order's.
/// </summary>
/// <remarks>
/// Negative amounts are refunds; amount `0` is refused rather than stored as a
/// receipt that changes nothing.
/// </remarks>
/// <param name="Date">When the money changed hands.</param>
/// <param name="Amount">Signed — negative is a refund; zero is invalid.</param>
/// <param name="Currency">What the customer actually paid in; the order's unless a rate applies.</param>
/// <param name="Rate">
/// The order's currency per unit of `Currency`, at most <see cref="RateDecimals"/>
/// decimal places — required exactly when the currencies differ.
/// </param>
/// <param name="Method">Kind of payment.</param>
/// <param name="IsAdvance">Whether the payment is an advance.</param>
/// <param name="Note">Free text, optional.</param>
public sealed record PaymentInput(
    DateOnly Date,
    decimal Amount,
    Currency Currency,
    decimal? Rate,
    PaymentMethod Method,
    bool IsAdvance,
    string? Note)
{
    /// <summary>How many decimal places a rate may have.</summary>
    public const int RateDecimals = 6;

    /// <summary>This payment as its share of the balance.</summary>
    public decimal OrderAmount(Currency orderCurrency)
        => Currency == orderCurrency
            ? PriceRounding.Round(Amount)
            : PriceRounding.Round(Amount * Rate.GetValueOrDefault());

    /// <summary>
    /// Payment-form rules:
    ///
    /// <list type="bullet">
    ///   <item><description><c>Date</c> required;</description></item>
    ///   <item><description><c>Amount</c> nonzero and already at the rounding
    ///     precision of prices.</description></item>
    ///   <item><description><c>Rate</c> required and positive exactly when the currencies differ,
    ///     with at most <see cref="RateDecimals"/> decimals, and the converted share
    ///     must be nonzero — a rate too small to move the stored share is a typo.</description></item>
    ///   <item><description><c>Note</c> ≤ <see cref="OrderPayment.NoteMaxLength"/>.</description></item>
    /// </list>
    ///
    /// `Method` and `IsAdvance` carry no rule of their own.
    /// </summary>
    public IReadOnlyList<ValidationError> Validate(Currency orderCurrency)
    {
        var errors = new List<ValidationError>();

        if (Date == default)
            errors.Add(new ValidationError(nameof(Date), "Validation_Required"));

        // Both checks go through the price rounding: an amount that rounds to zero is refused, and
        // so is one carrying more precision than prices keep, rather than being rounded silently.
        if (PriceRounding.Round(Amount) == 0m || Amount != PriceRounding.Round(Amount))
            errors.Add(new ValidationError(nameof(Amount), "Payment_AmountInvalid"));

        if (Currency != orderCurrency)
        {
            // A rate is required only when the currencies differ. It must be positive and have at
            // most RateDecimals places, so 2.7123456 is refused where 2.712346 passes.
            if (Rate is null or <= 0m || Rate != Math.Round(Rate.Value, RateDecimals))
                errors.Add(new ValidationError(nameof(Rate), "Payment_RateRequired"));
            else if (OrderAmount(orderCurrency) == 0m)
                errors.Add(new ValidationError(nameof(Amount), "Payment_AmountInvalid"));
        }

        // Length is measured after trimming, matching what Apply stores, so surrounding spaces do
        // not count against the limit.
        if (Note?.Trim().Length > OrderPayment.NoteMaxLength)
            errors.Add(new ValidationError(nameof(Note), "Validation_TooLong", OrderPayment.NoteMaxLength));

        return errors;
    }

    /// <summary>
    /// The rate proposed for converting <paramref name="from"/> into <paramref name="to"/>:
    /// what one unit of <paramref name="from"/> is worth in <paramref name="to"/> by the
    /// system's rates. Null when the currencies match (no conversion needed) or either
    /// one has no rate recorded, so the screen leaves the field empty for the clerk to fill in.
    /// Rounded to <see cref="RateDecimals"/>.
    /// </summary>
    public static decimal? ProposeRate(Currency from, Currency to, CurrencyConverter rates)
    {
        ArgumentNullException.ThrowIfNull(rates);

        if (from == to) return null;
        if (!rates.HasRate(from) || !rates.HasRate(to)) return null;

        // The rate is the converted value of exactly one unit of the source currency, rounded to
        // RateDecimals with midpoints away from zero, so a proposal passes the rate check in
        // Validate.
        return Math.Round(rates.Convert(new Money(1m, from), to).Amount, RateDecimals, MidpointRounding.AwayFromZero);
    }
}
