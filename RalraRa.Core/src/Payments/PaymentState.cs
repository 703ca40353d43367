namespace RalraRa.Core.Payments;

/// <summary>
/// An order's payment state.
/// </summary>
public enum PaymentState
{
    /// <summary>
    /// None is zero and is kept apart from Unpaid.
    /// </summary>
    None,
    Unpaid,
    Partial,
    Paid,
    Overpaid,
}
