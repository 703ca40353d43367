namespace RalraRa.Core.Constructions;

/// <summary>A leaf's hinge side.</summary>
public enum HingeSide
{
    /// <summary>
    /// The first member, so an unset side reads as Left.
    /// </summary>
    Left,
    Right,
}
