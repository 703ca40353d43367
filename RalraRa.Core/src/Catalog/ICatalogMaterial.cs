namespace RalraRa.Core.Catalog;

/// <summary>
/// The shape catalog rows share: a stable identity, a code and name, and an
/// archive flag.
/// </summary>
public interface ICatalogMaterial
{
    /// <summary>
    /// Id identifies the row. Archiving sets IsArchived through its setter and does not change the
    /// Id.
    /// </summary>
    int Id { get; }
    /// <summary>The row's code.</summary>
    string Code { get; }
    /// <summary>The row's name.</summary>
    string Name { get; }
    bool IsArchived { get; set; }
}
