namespace RalraRa.Core.Orders;

/// <summary>
/// The order's markup and discount terms.
/// </summary>
public sealed record OrderTerms(
    decimal MarkupPercent,
    DiscountKind DiscountKind,
    decimal DiscountValue);
