namespace RalraRa.Core.Orders;

/// <summary>
/// A line's charged amount — one arithmetic for the window position, the
/// extra position and the order line.
/// </summary>
public readonly record struct OrderLine(
    decimal UnitPrice,
    decimal Quantity,
    bool HasMarkup = true,
    decimal Correction = 0m)
{
    /// <summary>
    /// The total the designer sees: the product rounded, then the
    /// correction added.
    /// </summary>
    public decimal Total =>
        PriceRounding.Round(UnitPrice * Quantity) + Correction;

    /// <summary>
    /// The line under the order's markup; the same unit when the line
    /// takes no markup.
    /// </summary>
    public OrderLine WithMarkup(decimal markupPercent) =>
        HasMarkup
            ? this with
            {
                UnitPrice = PriceRounding.Round(UnitPrice * (1m + markupPercent / 100m))
            }
            : this;
}
