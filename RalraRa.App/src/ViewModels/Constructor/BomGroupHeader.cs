using RalraRa.Core.Bom;

namespace RalraRa.App.ViewModels.Constructor;

/// <summary>
/// Specification group header: each group opens with its title and its weight subtotal,
/// and rows are listed under their header.
/// </summary>
/// <param name="Group">The group, used for sort order and as a stable code.</param>
/// <param name="Title">The element type as user-facing text.</param>
/// <param name="SubtotalText">Weight «per piece / total» rendered as text.</param>
public sealed record BomGroupHeader(BomGroup Group, string Title, string SubtotalText)
{
    /// <summary>
    /// Lets a header shown without a template display its title instead of the record's generated
    /// text.
    /// </summary>
    public override string ToString() => Title;
}
