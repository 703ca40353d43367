namespace RalraRa.Core.Catalog;

/// <summary>
/// The kind of decor on a recipe.
/// </summary>
public enum ColorKind
{
    /// <summary>
    /// The first member, so an unset ColorKind reads as White.
    /// </summary>
    White,
    /// <summary>Laminated.</summary>
    Laminated,
    /// <summary>Anodised.</summary>
    Anodised,
    Painted,
}
