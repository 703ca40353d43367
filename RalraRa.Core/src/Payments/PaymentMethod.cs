namespace RalraRa.Core.Payments;

/// <summary>
/// How a payment came in: cash, bank transfer, or card.
/// </summary>
public enum PaymentMethod
{
    /// <summary>
    /// The first member, so an unset method reads as Cash.
    /// </summary>
    Cash,
    Transfer,
    Card,
}
