namespace RalraRa.Core.Catalog.Import;

/// <summary>The sheets of the import workbook.</summary>
public enum ImportSheet
{
    /// <summary>
    /// The values are implicit, so reordering members changes the number each sheet maps to.
    /// </summary>
    Profiles,
    Prices,
    Glazing,
}
