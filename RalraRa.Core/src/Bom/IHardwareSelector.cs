using RalraRa.Core.Catalog;

namespace RalraRa.Core.Bom;

/// <summary>
/// Picks the <see cref="Hardware"/> of a given kind for a field.
/// </summary>
public interface IHardwareSelector
{
    /// <summary>
    /// Returns a Hardware row for the kind asked for, chosen in the context of the given field.
    /// </summary>
    Hardware Select(BomContext context, BomField field, HardwareKind kind);
}
