using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using RalraRa.Data.Services;
using RalraRa.Core.Catalog;

namespace RalraRa.Data;

/// <summary>
/// Creates the real database when it does not exist yet and applies pending migrations
/// when it does. An existing file is backed up first and the backup rotated.
/// </summary>
public static class DatabaseInitializer
{
    /// <summary>Backups kept in the backup folder — older ones are removed.</summary>
    public const int BackupsToKeep = 10;

    /// <summary>
    /// Connection string for the given file, with foreign keys switched on.
    /// </summary>
    public static string ConnectionString(string databasePath)
    {
        // Goes through the builder so a path with spaces or special characters is escaped properly
        // in the connection string.
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = databasePath,
            // Off by default in SQLite.
            ForeignKeys = true,
        };
        return builder.ToString();
    }

    /// <summary>
    /// One place for every context built outside the container, so each of them gets the same
    /// provider settings.
    /// </summary>
    public static DbContextOptions<RalraRaDbContext> CreateOptions(string databasePath) =>
        new DbContextOptionsBuilder<RalraRaDbContext>()
            .UseDatabase(databasePath)
            .Options;

    /// <summary>
    /// Configures the typed builder for the SQLite file at <paramref name="databasePath"/>.
    /// </summary>
    public static DbContextOptionsBuilder<TContext> UseDatabase<TContext>(
        this DbContextOptionsBuilder<TContext> options,
        string databasePath)
        where TContext : DbContext
    {
        ((DbContextOptionsBuilder)options).UseDatabase(databasePath);
        // Returns the typed builder so calls can still be chained without a cast.
        return options;
    }

    public static DbContextOptionsBuilder UseDatabase(
        this DbContextOptionsBuilder options,
        string databasePath)
    {
        // Split queries load each included collection with its own statement, so multi-level
        // includes do not multiply rows.
        return options.UseSqlite(ConnectionString(databasePath), sqlite => sqlite
            .UseQuerySplittingBehavior(QuerySplittingBehavior.SplitQuery));
    }

    /// <param name="databasePath">Target file — created if missing.</param>
    /// <param name="backupDirectory">Where backup copies go.</param>
    /// <param name="now">Injectable for tests.</param>
    public static DatabaseInitResult Initialize(
        string databasePath,
        string backupDirectory,
        DateTime? now = null)
    {
        // The one timestamp shared by the backup names and every initializer below, so a single
        // start-up stays consistent.
        var at = now ?? DateTime.Now;
        // Migrate cannot create the folder; a bare file name resolves against the current
        // directory, so the folder is never null.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(databasePath))!);

        // The safety copy is taken on every start-up that finds a non-empty file.
        string? backup = null;
        // An empty file has nothing worth keeping, and opening it is what makes it non-empty.
        if (File.Exists(databasePath) && new FileInfo(databasePath).Length > 0)
        {
            backup = DatabaseBackup.Create(databasePath, backupDirectory, at, BackupsToKeep);
        }

        // Opened only after the copy is taken, so the backup reflects the file before any change.
        using var db = new RalraRaDbContext(CreateOptions(databasePath));

        // No applied migrations at all — a file the app never built.
        var created = !db.Database.GetAppliedMigrations().Any();

        string? upgradeBackup = null;
        // A fresh build has no backup and nothing to keep; an existing file with no pending
        // migration is a plain start-up.
        if (!created && backup is not null && db.Database.GetPendingMigrations().Any())
        {
            // A pending migration on top of an existing file is a version jump: keep the
            // pre-upgrade copy under its own name so rotation does not remove it.
            var key = typeof(DatabaseInitializer).Assembly.GetName().Version?.ToString(3) ?? "0";
            upgradeBackup = DatabaseBackup.KeepBeforeUpgrade(backup, backupDirectory, key, at);
        }

        // Must run before any seeding or initializer below, since they all read the current
        // schema.
        db.Database.Migrate();

        if (created)
        {
            // Only a database built on this start gets demo data; an existing one is never seeded
            // again.
            DemoDataSeeder.Seed(db, at.ToUniversalTime());
        }

        // Runs on every start, not only when the database is created: it only ever fills a gap.
        EnsureCompanySettings(db);

        // The initializers below read the company row with Single, so EnsureCompanySettings has to
        // run before them.
        DefaultProfileInitializer.Run(db, at.ToUniversalTime());

        OrderProfilePinner.Run(db, at.ToUniversalTime());
        OrderProfilePinner.RecordAbsentBeads(db, at.ToUniversalTime());

        DefaultHardwareInitializer.Run(db, at.ToUniversalTime());
        // The hardware pinning runs after the defaults are marked, so orders pin the marked set.
        OrderProfilePinner.PinHardware(db, at.ToUniversalTime());
        OrderProfilePinner.PinReinforcements(db, at.ToUniversalTime());
        // The snapshot check runs last so it sees every pin written above.
        var ordersWithoutSnapshot = OrderSnapshotInitializer.Run(db, at.ToUniversalTime());

        return new DatabaseInitResult(created, backup, upgradeBackup, ordersWithoutSnapshot);
    }

    static void EnsureCompanySettings(RalraRaDbContext context)
    {
        // A new CompanySettings is assumed to get Id 1, the row every initializer expects.
        if (!context.CompanySettings.Any(c => c.Id == 1))
        {
            context.CompanySettings.Add(new CompanySettings());
            context.SaveChanges();
        }
    }
}
