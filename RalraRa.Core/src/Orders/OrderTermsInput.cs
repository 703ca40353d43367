using RalraRa.Core.Common;

namespace RalraRa.Core.Orders;

/// <summary>
/// The order's terms after a read, and what was wrong with any of it.
/// A value that could not be read keeps what was there before - the other
/// value still gets applied, and both are shown as wrong at once.
/// </summary>
public sealed record OrderTermsInput(
    OrderTerms Terms,
    ValidationError? MarkupError,
    ValidationError? DiscountError)
{
    public bool IsValid => MarkupError is null && DiscountError is null;

    /// <summary>
    /// A null kind keeps the stored discount kind. Empty or blank text reads as zero, not as an
    /// error.
    /// </summary>
    public static OrderTermsInput Read(
        string markupText, DiscountKind? kind, string discountText, OrderTerms stored)
    {
        ArgumentNullException.ThrowIfNull(stored);

        var discountKind = kind ?? stored.DiscountKind;

        var markupError = Parse(nameof(Order.MarkupPercent), markupText, out var markup);
        // Range rules are checked on a throwaway order holding only this value, so one bad field
        // cannot mark the other wrong.
        markupError ??= Check(new Order { MarkupPercent = markup });

        var discountError = Parse(nameof(Order.DiscountValue), discountText, out var discount);
        // The discount is checked with its kind, since the allowed range may depend on it.
        discountError ??= Check(new Order { DiscountKind = discountKind, DiscountValue = discount });

        var terms = stored;
        if (markupError is null) terms = terms with { MarkupPercent = markup };
        // Kind and value are applied together so a valid value never pairs with another kind.
        if (discountError is null) terms = terms with { DiscountKind = discountKind, DiscountValue = discount };

        return new OrderTermsInput(terms, markupError, discountError);
    }

    private static ValidationError? Parse(string field, string text, out decimal value)
    {
        // Stays zero when parsing fails; the caller ignores it once an error is returned.
        value = 0;
        return string.IsNullOrWhiteSpace(text) || DecimalParser.TryParse(text, out value)
            ? null
            : new ValidationError(field, "Validation_NotANumber");
    }

    /// <summary>
    /// Only the first validation error is reported for a field.
    /// </summary>
    private static ValidationError? Check(Order terms) => terms.ValidateTerms().FirstOrDefault();
}
