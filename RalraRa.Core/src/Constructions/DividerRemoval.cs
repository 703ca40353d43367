namespace RalraRa.Core.Constructions;

/// <summary>The outcome of removing a divider; everything but Allowed carries its reason.</summary>
public enum DividerRemoval
{
    /// <summary>
    /// NotADivider is zero, so an unset outcome does not read as Allowed.
    /// </summary>
    NotADivider,
    Allowed,
    LosesSash,
    BlockedByInnerDividers,
    BlockedByStulp,
}
