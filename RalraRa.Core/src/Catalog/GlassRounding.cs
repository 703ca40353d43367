namespace RalraRa.Core.Catalog;

/// <summary>Billing-area rounding for glass.</summary>
public enum GlassRounding
{
    /// <summary>No rounding: exact millimetres.</summary>
    None,
    /// <summary>
    /// The values are implicit, so inserting a member renumbers every member after it.
    /// </summary>
    Nearest,
    Down,
    Up,
}
