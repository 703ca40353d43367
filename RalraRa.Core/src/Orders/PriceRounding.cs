using System;

namespace RalraRa.Core.Orders;

/// <summary>
/// The order's rounding rule: two decimals, halves away from zero.
/// </summary>
public static class PriceRounding
{
    /// <summary>
    /// Rounded the way the price is, to half away from zero.
    /// </summary>
    public static decimal Round(decimal amount) =>
        Math.Round(amount, 2, MidpointRounding.AwayFromZero);
}
