namespace RalraRa.Core.Profit;

/// <summary>Where a line's profit category comes from: the system, the order lines, or unreadable.</summary>
public enum ProfitSystemKind
{
    /// <summary>
    /// The first member, so an unset kind reads as System.
    /// </summary>
    System,
    OrderLines,
    Unreadable,
}
