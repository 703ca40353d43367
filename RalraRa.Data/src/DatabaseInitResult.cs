using System.Collections.Generic;

namespace RalraRa.Data;

/// <summary>
/// What <see cref="DatabaseInitializer.Initialize"/> did on this start-up.
/// </summary>
/// <param name="Created">true when the database had no applied migrations and was built from scratch — <see cref="DemoDataSeeder"/> then ran.</param>
/// <param name="BackupPath">The timestamped copy taken before the database was opened — <see langword="null"/> when nothing was taken.</param>
/// <param name="UpgradeBackupPath">The copy kept under an "upgrade" name when pending migrations were applied to an existing file — <see langword="null"/> when nothing was kept.</param>
/// <param name="OrdersWithoutSnapshot">The orders reported by <see cref="OrderSnapshotInitializer"/>.</param>
public sealed record DatabaseInitResult(
    bool Created,
    string? BackupPath,
    string? UpgradeBackupPath,
    IReadOnlyList<string> OrdersWithoutSnapshot);
