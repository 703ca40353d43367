using RalraRa.Core.Pricing;

namespace RalraRa.Core.Payments;

/// <summary>
/// One payment received against an order, with its own receipt number
/// (`{order}/{number}`).
/// </summary>
public partial class OrderPayment
{
    /// <summary>The note's length limit.</summary>
    public const int NoteMaxLength = 500;

    /// <summary>Length limit of a void reason; capped like notes.</summary>
    public const int VoidReasonMaxLength = 500;

    /// <summary>Identity.</summary>
    public int Id { get; set; }

    /// <summary>The order this belongs to.</summary>
    public int OrderId { get; set; }

    /// <summary>Second half of the receipt number (`{order}/{number}`).</summary>
    public int Number { get; set; }

    /// <summary>When the money changed hands, per the clerk's own entry.</summary>
    public DateOnly Date { get; set; }

    /// <summary>
    /// The amount as received, in `Currency` — what the customer actually handed over.
    /// </summary>
    public decimal Amount { get; set; }

    /// <summary>The currency the customer actually paid in; equal to the order's own when
    /// no conversion applies (see `Rate`).</summary>
    public Currency Currency { get; set; }

    /// <summary>
    /// The conversion rate into the order's currency, recorded per payment.
    /// </summary>
    /// <remarks>
    /// Null exactly when the currencies match — nothing was converted, and there is
    /// nothing to record. Never `1.0` standing in for that, which would read as a rate
    /// somebody chose.
    /// </remarks>
    public decimal? Rate { get; set; }

    /// <summary>
    /// This payment in the order's currency — what the balance is actually summed over.
    /// Computed from `Amount` and `Rate` at entry and stored, not recomputed on read.
    /// </summary>
    public decimal OrderAmount { get; set; }

    /// <summary>How it was paid. Recorded per payment: a customer can pay some cash and
    /// some by transfer.</summary>
    public PaymentMethod Method { get; set; }

    /// <summary>
    /// Whether this payment is an advance.
    /// </summary>
    public bool IsAdvance { get; set; }

    /// <summary>Free-text note; null when the clerk left none.</summary>
    public string? Note { get; set; }

    /// <summary>
    /// When the receipt was printed; null on a receipt that was never printed.
    /// </summary>
    public DateTime? PrintedAtUtc { get; set; }

    /// <summary>
    /// The calendar day a void was confirmed on; null while live.
    /// </summary>
    public DateOnly? VoidedOn { get; set; }

    /// <summary>When the void was confirmed, for the record; null while live.</summary>
    public DateTime? VoidedAtUtc { get; set; }

    /// <summary>Why it was voided, for the record; null while live or when none was given.</summary>
    public string? VoidReason { get; set; }

    /// <summary>When the row was created (stored as UTC).</summary>
    public DateTime CreatedAtUtc { get; set; }

    /// <summary>When the row was last written (stored as UTC).</summary>
    public DateTime UpdatedAtUtc { get; set; }

    /// <summary>
    /// Amounts are stored signed: negative is a refund, paid out rather than received.
    ///
    /// A property rather than a stored column because it says nothing a sign does not.
    /// </summary>
    public bool IsRefund => Amount < 0m;

    /// <summary>
    /// Whether the row moves the order's balance, so "counts" has one definition.
    /// </summary>
    public bool Counts => !IsVoided;

    /// <summary>
    /// The receipt's printed number: parent number, slash, this receipt's own number.
    /// </summary>
    public string ReceiptNumber(string orderNumber) => $"{orderNumber}/{Number}";

    /// <summary>Still correctable in place — only while it was neither printed nor voided.</summary>
    public bool IsChangeable => !IsPrinted && !IsVoided;

    /// <summary>
    /// Copies the clerk's answer onto this row — the single translation from the
    /// validated input to stored fields, shared by entry and edit so the two cannot
    /// drift.
    /// </summary>
    public void Apply(PaymentInput input, Currency orderCurrency)
    {
        // Apply writes over every form field, so a row corrected by Apply keeps nothing of its
        // earlier values for these fields.
        ArgumentNullException.ThrowIfNull(input);

        Date = input.Date;
        Amount = input.Amount;
        Currency = input.Currency;
        // Rate is forced to null when the currencies match, even if the input carried one, so a
        // null Rate always means no conversion.
        Rate = input.Currency == orderCurrency ? null : input.Rate;
        // OrderAmount is fixed here from this input and stored; a later change to Amount or Rate
        // leaves it stale until Apply runs again.
        OrderAmount = input.OrderAmount(orderCurrency);
        Method = input.Method;
        IsAdvance = input.IsAdvance;

        // A blank or whitespace-only note is stored as null rather than as an empty string, and a
        // kept note loses its surrounding spaces.
        Note = string.IsNullOrWhiteSpace(input.Note) ? null : input.Note.Trim();
    }
}
