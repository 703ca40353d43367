namespace RalraRa.App.ViewModels.Constructor;

/// <summary>
/// A single specification row with its cells
/// (element, code, name, colour, size, angles, area, quantity, piece price, total),
/// attached to its group header.
/// </summary>
/// <param name="Header">The group header; one object per group, shared by its rows.</param>
/// <param name="Element">Cell 1: the element.</param>
/// <param name="Code">Cell 2: the catalogue code.</param>
/// <param name="Name">Cell 3: the catalogue name.</param>
/// <param name="Color">Cell 4: the element colour.</param>
/// <param name="Size">Cell 5: the size, W and H together.</param>
/// <param name="Angles">Cell 6: cut angles.</param>
/// <param name="Area">Cell 7: area in m².</param>
/// <param name="Quantity">Cell 8: quantity in pieces of the item.</param>
/// <param name="PiecePrice">Cell 9: piece price rendered as text.</param>
/// <param name="Total">Cell 10: total rendered as text.</param>
public sealed record BomRow(
    BomGroupHeader Header,
    string Element,
    string Code,
    string Name,
    string Color,
    string Size,
    string Angles,
    string Area,
    string Quantity,
    string PiecePrice,
    string Total);
