namespace RalraRa.Core.Constructions;

/// <summary>
/// Which way a leaf opens.
/// </summary>
public enum OpeningDirection
{
    /// <summary>
    /// The first member, so an unset direction reads as Inward.
    /// </summary>
    Inward,
    Outward,
}
