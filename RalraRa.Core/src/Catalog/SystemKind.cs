namespace RalraRa.Core.Catalog;

/// <summary>Which kind of construction a system builds.</summary>
public enum SystemKind
{
    /// <summary>
    /// The first member, so an unset kind reads as Window.
    /// </summary>
    Window,
    CurtainWall,
}
