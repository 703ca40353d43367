namespace RalraRa.Core.Pricing;

/// <summary>
/// The unit of a price row's value.
/// </summary>
public enum PriceUnit
{
    /// <summary>Per metre.</summary>
    PerMetre,
    /// <summary>Per kilogram.</summary>
    PerKg,
}
