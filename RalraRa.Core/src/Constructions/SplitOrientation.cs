namespace RalraRa.Core.Constructions;

/// <summary>Orientation of a divider: a vertical line splits the width (a mullion), a horizontal line splits the height (a transom).</summary>
public enum SplitOrientation
{
    /// <summary>
    /// The first member, so an unset divider reads as vertical, which is a mullion.
    /// </summary>
    Vertical,
    Horizontal,
}
