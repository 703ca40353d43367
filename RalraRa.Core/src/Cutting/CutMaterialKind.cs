namespace RalraRa.Core.Cutting;

/// <summary>
/// Which kind of material a cut is made from.
/// </summary>
public enum CutMaterialKind
{
    /// <summary>
    /// The first member, so an unset kind reads as Profile.
    /// </summary>
    Profile,
    Bead,
    Reinforcement,
}
