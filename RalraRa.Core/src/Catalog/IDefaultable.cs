namespace RalraRa.Core.Catalog;

/// <summary>
/// A table whose rows can be the one chosen automatically where no explicit
/// choice is made.
/// </summary>
public interface IDefaultable
{
    /// <summary>Whether this row is the default.</summary>
    bool IsDefault { get; set; }
}
