namespace RalraRa.Core.Catalog;

/// <summary>
/// The unit an order-level extra is priced in.
/// </summary>
public enum ExtraUnit
{
    /// <summary>
    /// The first member, so an unset unit reads as Piece.
    /// </summary>
    Piece,
    Metre,
    SquareMetre,
    Fixed,
}
