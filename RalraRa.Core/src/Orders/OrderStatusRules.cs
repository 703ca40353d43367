namespace RalraRa.Core.Orders;

/// <summary>
/// Which transitions are allowed, and what they do to the order:
///
///   editable:     Draft  ⇄ Offer  ⇄ Confirmed   (Draft may go straight to Confirmed)
///   operational:  Confirmed → InProduction → Completed
///   terminal:     anything → Cancelled
///
/// Moving from an editable status to Confirmed freezes the order; moving from
/// Confirmed back to an editable status unfreezes it.
/// </summary>
public static class OrderStatusRules
{
    /// <summary>
    /// Throws for a status missing from the table, so every new status needs an entry there.
    /// </summary>
    public static IReadOnlyList<OrderStatus> AllowedTargets(OrderStatus from) => Transitions[from];

    public static bool CanChange(OrderStatus from, OrderStatus to) => Transitions[from].Contains(to);

    /// <summary>
    /// Whether the order's customer, terms, extras and notes may still change.
    /// </summary>
    public static bool IsEditable(OrderStatus status) =>
        status is OrderStatus.Draft or OrderStatus.Offer;

    /// <summary>
    /// Only drafts and cancelled orders may be deleted.
    /// </summary>
    public static bool CanDelete(OrderStatus status) =>
        status is OrderStatus.Draft or OrderStatus.Cancelled;

    /// <summary>
    /// Confirmed and later statuses may pin locked prices; drafts and offers may not.
    /// </summary>
    public static bool CanPinLocked(OrderStatus status) =>
        status is OrderStatus.Confirmed or OrderStatus.InProduction or OrderStatus.Completed;

    /// <summary>
    /// Completed is left out, so a finished order's snapshot stays as it was.
    /// </summary>
    public static bool CanUpdateSnapshot(OrderStatus status) =>
        status is OrderStatus.Confirmed or OrderStatus.InProduction;

    /// <summary>
    /// Only Confirmed back to Draft or Offer unfreezes; InProduction has no way back to an editable
    /// status.
    /// </summary>
    public static bool Unfreezes(OrderStatus from, OrderStatus to) =>
        from == OrderStatus.Confirmed && IsEditable(to);

    /// <summary>
    /// Covers Draft straight to Confirmed as well as Offer to Confirmed.
    /// </summary>
    public static bool Freezes(OrderStatus from, OrderStatus to) =>
        IsEditable(from) && to == OrderStatus.Confirmed;

    /// <summary>
    /// Cancelled has no targets, so it is final; every other status may be cancelled.
    /// </summary>
    private static readonly Dictionary<OrderStatus, OrderStatus[]> Transitions = new()
    {
        [OrderStatus.Draft] = [OrderStatus.Offer, OrderStatus.Confirmed, OrderStatus.Cancelled],
        [OrderStatus.Offer] = [OrderStatus.Draft, OrderStatus.Confirmed, OrderStatus.Cancelled],
        [OrderStatus.Confirmed] = [OrderStatus.Draft, OrderStatus.Offer, OrderStatus.InProduction, OrderStatus.Cancelled],
        [OrderStatus.InProduction] = [OrderStatus.Completed, OrderStatus.Cancelled],
        [OrderStatus.Completed] = [OrderStatus.Cancelled],
        [OrderStatus.Cancelled] = [],
    };
}
