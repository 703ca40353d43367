namespace RalraRa.Core.Constructions;

/// <summary>Which selector slot a material choice is stored under.</summary>
public enum MaterialKind
{
    /// <summary>
    /// The first member, so an unset slot reads as Color.
    /// </summary>
    Color,
    Hardware,
    Reinforcement,
    Glass,
}
