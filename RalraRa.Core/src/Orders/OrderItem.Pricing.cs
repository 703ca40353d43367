namespace RalraRa.Core.Orders;

/// <summary>How the position's price was set.</summary>
public partial class OrderItem
{
    /// <summary>A hand-entered unit price stands in for the scheduled one.</summary>
    public bool IsPriceFixed => FixedUnitPrice is not null;

    /// <summary>
    /// The order's markup is laid over the line's price (no fixed price replaces it), so the
    /// rounding difference of the customer prices may be placed on this line.
    /// </summary>
    public bool LineMarkupOverridden => Line.HasMarkup;
}
