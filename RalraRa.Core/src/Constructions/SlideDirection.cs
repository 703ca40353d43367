namespace RalraRa.Core.Constructions;

/// <summary>Which way a sliding leaf moves.</summary>
public enum SlideDirection
{
    /// <summary>
    /// The first member, so an unset direction reads as Left.
    /// </summary>
    Left,
    Right,
}
