using Microsoft.Data.Sqlite;

namespace RalraRa.Data;

/// <summary>
/// Timestamped copies of the database file in the backup folder: one before every start-up that
/// finds a file, rotated to the newest few, and a pre-upgrade copy that rotation leaves alone.
/// </summary>
public static class DatabaseBackup
{
    private const string Stamp = "yyyyMMdd-HHmmss-fff";

    /// <summary>
    /// Copies <paramref name="databasePath"/> into <paramref name="backupDirectory"/> and removes the
    /// oldest copies beyond <paramref name="keep"/>. Returns the path of the new copy.
    /// </summary>
    public static string Create(string databasePath, string backupDirectory, DateTime at, int keep)
    {
        Directory.CreateDirectory(backupDirectory);
        var name = Path.GetFileNameWithoutExtension(databasePath);
        var extension = Path.GetExtension(databasePath);
        var target = Unique(Path.Combine(backupDirectory, $"{name}-backup-{at.ToString(Stamp)}"), extension);

        // The SQLite backup API copies a consistent image, including pages still in the WAL file.
        using (var source = Open(databasePath, SqliteOpenMode.ReadWrite))
        using (var copy = Open(target, SqliteOpenMode.ReadWriteCreate))
        {
            source.BackupDatabase(copy);
        }

        // The stamp sorts by time, so the newest copies come first by name.
        foreach (var old in Directory.GetFiles(backupDirectory, $"{name}-backup-*{extension}")
                     .OrderByDescending(Path.GetFileName, StringComparer.Ordinal)
                     .Skip(keep))
        {
            File.Delete(old);
        }

        return target;
    }

    /// <summary>
    /// Keeps <paramref name="backup"/> once more under an upgrade name carrying
    /// <paramref name="versionKey"/>, which rotation does not touch. Returns the kept path.
    /// </summary>
    public static string KeepBeforeUpgrade(string backup, string backupDirectory, string versionKey, DateTime at)
    {
        Directory.CreateDirectory(backupDirectory);
        var name = Path.GetFileNameWithoutExtension(backup);
        var backupMark = name.LastIndexOf("-backup-", StringComparison.Ordinal);
        var database = backupMark < 0 ? name : name[..backupMark];
        var target = Unique(
            Path.Combine(backupDirectory, $"{database}-before-upgrade-{versionKey}-{at.ToString(Stamp)}"),
            Path.GetExtension(backup));
        File.Copy(backup, target);
        return target;
    }

    private static SqliteConnection Open(string path, SqliteOpenMode mode)
    {
        // No pooling, so no handle stays open on the copies that rotation deletes later.
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = path, Mode = mode, Pooling = false,
        }.ToString());
        connection.Open();
        return connection;
    }

    private static string Unique(string pathWithoutExtension, string extension)
    {
        var path = pathWithoutExtension + extension;
        for (var n = 2; File.Exists(path); n++)
        {
            path = $"{pathWithoutExtension}-{n}{extension}";
        }
        return path;
    }
}
