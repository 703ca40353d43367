namespace RalraRa.Core.Snapshots;

/// <summary>
/// What produced a snapshot: confirmation, upgrade, or a manual write.
/// </summary>
public enum SnapshotOrigin
{
    /// <summary>
    /// The first member, so an unset origin reads as Confirmation.
    /// </summary>
    Confirmation,
    Upgrade,
    Manual,
}
