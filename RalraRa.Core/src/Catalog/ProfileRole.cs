namespace RalraRa.Core.Catalog;

/// <summary>
/// What a profile is.
/// </summary>
public enum ProfileRole
{
    /// <summary>
    /// The values are implicit, and the members from Stulp on follow Other. Add new roles at the
    /// end to keep existing numbers unchanged.
    /// </summary>
    Frame,
    Sash,
    Mullion,
    Transom,
    Bead,
    Threshold,
    Coupler,
    Other,
    /// <summary>A stulp.</summary>
    Stulp,
    /// <summary>A mullion/transom cap.</summary>
    Cap,
    /// <summary>A pressure plate.</summary>
    PressurePlate,
    /// <summary>A vent frame.</summary>
    VentFrame,
}
