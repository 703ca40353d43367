namespace RalraRa.Core.Catalog;

/// <summary>The formula behind an order-level extra's quantity.</summary>
public enum ExtraQuantityRule
{
    /// <summary>
    /// The first member, so an unset rule reads as None.
    /// </summary>
    None,
    Width,
    Height,
    Perimeter,
    Area,
    SashCount,
    SashArea,
    PositionCount,
}
