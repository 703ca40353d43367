namespace RalraRa.Core.Bom;

/// <summary>The group a BOM line is listed under.</summary>
public enum BomGroup
{
    /// <summary>
    /// MaterialList sorts rows by this declaration order, so moving a member moves its rows on the
    /// sheet.
    /// </summary>
    Profiles,
    Reinforcement,
    Beads,
    Glass,
    Hardware,
    Accessories,
}
