namespace RalraRa.Core.Bom;

/// <summary>The unit a BOM line's quantity is counted in.</summary>
public enum BomUnit
{
    /// <summary>
    /// Part of the material list's grouping key, so equal codes in different units never sum
    /// together.
    /// </summary>
    Piece,
    Set,
    Metre,
    SquareMetre,
}
