namespace RalraRa.Core.Orders;

/// <summary>
/// Workflow states of an order.
/// </summary>
public enum OrderStatus
{
    /// <summary>
    /// The first member, so a new or unset order reads as Draft.
    /// </summary>
    Draft,
    Offer,
    Confirmed,
    InProduction,
    Completed,
    Cancelled,
}
