namespace RalraRa.Core.Profit;

/// <summary>Which moment an order is dated at for the profit report.</summary>
public enum ProfitDateBasis
{
    /// <summary>
    /// The first member, so an unset basis dates orders at confirmation.
    /// </summary>
    Confirmed,
    Completed,
}
