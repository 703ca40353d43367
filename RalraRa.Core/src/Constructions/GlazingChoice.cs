namespace RalraRa.Core.Constructions;

/// <summary>
/// One field's glazing decision.
/// </summary>
public enum GlazingChoice
{
    /// <summary>Glass applied.</summary>
    Applied,
    /// <summary>No price table for the glass.</summary>
    NoTable,
    /// <summary>No glass at all.</summary>
    NoGlass,
    /// <summary>Glass cut by hand.</summary>
    ByHand,
    /// <summary>No glass found.</summary>
    NotFound,
}
