using RalraRa.Core.Catalog;

namespace RalraRa.Core.Bom;

/// <summary>
/// The hardware requirements of one field.
/// </summary>
public interface IHardwareRequirements
{
    /// <summary>
    /// Returns the requirements for the given field only. Callers enumerate the result per field.
    /// </summary>
    IEnumerable<HardwareRequirement> For(
        BomContext context,
        BomField field);
}
