/*
 * Exercises DatabaseInitializer on a temporary database in three cases. A first start creates and
 * seeds it, later starts make and rotate backups, and a write gate registered in the service
 * container refuses writes. Each test builds and disposes its own DataTestDatabase, so no test
 * sees another's files.
 */
using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Orders;
using RalraRa.Data;
using RalraRa.Data.Services;

namespace RalraRa.Tests.Data;

public class DatabaseStartupTests
{
    [Fact]
    public void First_start_builds_the_schema_and_seeds_the_demo_catalog()
    {
        using var data = new DataTestDatabase();

        // Created together with a null BackupPath marks a first start, when there is no earlier
        // file to copy.
        Assert.True(data.Result!.Created);
        Assert.Null(data.Result.BackupPath);
        Assert.Empty(data.Result.OrdersWithoutSnapshot);
        using var db = data.Open();
        Assert.Empty(db.Database.GetPendingMigrations());
        Assert.Equal(2, db.ProfileSystems.Count());
        Assert.True(db.Glass.Any() && db.Hardware.Any() && db.Extras.Any() && db.Offcuts.Any());
        // The initialisers ran on the seeded catalog: defaults marked, their stamps set.
        var company = db.CompanySettings.Single();
        Assert.NotNull(company.DefaultProfilesSetAtUtc);
        Assert.NotNull(company.OrderSnapshotsTakenAtUtc);
        Assert.Contains(db.Profiles, p => p.IsDefault);
        Assert.Contains(db.Hardware, h => h.IsDefault);
    }

    [Fact]
    public void Later_starts_back_up_first_and_rotate_but_keep_the_pre_upgrade_copy()
    {
        using var data = new DataTestDatabase();
        string? kept = null;
        var backups = new List<string>();
        // BackupsToKeep + 2 starts make two more backups than the rotation keeps; if BackupsToKeep
        // were 5, seven starts would make seven copies and the two oldest should be removed.
        for (var start = 1; start <= DatabaseInitializer.BackupsToKeep + 2; start++)
        {
            var result = DatabaseInitializer.Initialize(data.DatabasePath, data.BackupDirectory,
                DataTestDatabase.Start.AddMinutes(start));
            Assert.False(result.Created);
            Assert.Null(result.UpgradeBackupPath);
            backups.Add(result.BackupPath!);
            // ??= keeps only the pre-upgrade copy made from the first, oldest backup, and that
            // copy must still survive the rotation that removes its source.
            kept ??= DatabaseBackup.KeepBeforeUpgrade(result.BackupPath!, data.BackupDirectory, "9.9.9",
                DataTestDatabase.Start.AddMinutes(start));
        }

        // Ordering both sides makes the comparison independent of the order Directory.GetFiles
        // returns.
        var files = Directory.GetFiles(data.BackupDirectory).Order().ToList();
        // The newest BackupsToKeep copies and the pre-upgrade copy; the two oldest copies are gone.
        Assert.Equal([.. backups.TakeLast(DatabaseInitializer.BackupsToKeep).Append(kept!).Order()], files);
        // A backup is a whole database, readable on its own.
        using var copy = new RalraRaDbContext(DatabaseInitializer.CreateOptions(backups[^1]));
        Assert.Equal(2, copy.ProfileSystems.Count());
    }

    [Fact]
    public async Task A_refusing_gate_blocks_every_write_and_lets_reads_through()
    {
        var gate = new RefusingGate();
        using var data = new DataTestDatabase(gate: gate);
        var customers = data.Get<CustomerService>();
        int id;
        // The customer is written through Open, which goes past the container and so past the
        // gate; it gives the refused delete and the list something to act on.
        using (var db = data.Open())
        {
            db.Customers.Add(new Customer { Name = "Nino" });
            db.SaveChanges();
            id = db.Customers.Single().Id;
        }

        var saved = await Assert.ThrowsAsync<DataWriteBlockedException>(
            () => customers.SaveAsync(new Customer { Name = "Giorgi" }));
        // The exception carries the gate's BlockedMessage text unchanged.
        Assert.Equal(gate.BlockedMessage, saved.Message);
        // The bulk delete goes past SaveChanges and is refused all the same.
        await Assert.ThrowsAsync<DataWriteBlockedException>(() => customers.DeleteAsync(id));
        // Reads still pass through the gated service, and only the customer written before shows,
        // so neither refused call changed anything.
        Assert.Equal(["Nino"], (await customers.ListAsync()).Select(c => c.Customer.Name));
    }

    /// <summary>
    /// Denies everything: CanWrite is false and every Ensure check returns false.
    /// </summary>
    private sealed class RefusingGate : IDataWriteGate
    {
        public bool CanWrite => false;
        public string BlockedMessage => "No licence: view only.";
        public bool EnsureCanEdit() => false;
        public bool EnsureCanExport() => false;
        public bool EnsureCanOptimise() => false;
    }
}
