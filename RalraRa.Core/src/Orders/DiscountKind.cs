namespace RalraRa.Core.Orders;

/// <summary>An order-level discount's value type.</summary>
public enum DiscountKind
{
    /// <summary>
    /// The first member, so an unset discount reads as a percentage.
    /// </summary>
    Percent,
    Fixed,
}
