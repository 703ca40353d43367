#nullable enable
using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Catalog;

namespace RalraRa.Data;

/// <summary>
/// Marks the hardware items of the default set as <see cref="Hardware.IsDefault"/> — once,
/// guarded by the company settings' own timestamp.
/// </summary>
public static class DefaultHardwareInitializer
{
    /// <summary>
    /// <paramref name="db"/> is already migrated. Returns how many hardware items were
    /// marked — 0 on every repeat.
    /// </summary>
    public static int Run(RalraRaDbContext db, DateTime nowUtc)
    {
        ArgumentNullException.ThrowIfNull(db);

        // Single throws when the company row is missing, so EnsureCompanySettings has to run
        // first.
        var company = db.CompanySettings.Single(c => c.Id == 1);
        // The timestamp rather than the flags decides; a default the user later clears stays
        // cleared.
        if (company.DefaultHardwareSetAtUtc is not null)
        {
            return 0;
        }

        var catalog = db.Hardware.ToList();
        var marked = DefaultHardware.Missing(catalog).ToList();
        marked.ForEach(missing => missing.Used.IsDefault = true);

        // The timestamp is set even when nothing is marked, so an empty catalog is not scanned
        // again.
        company.DefaultHardwareSetAtUtc = nowUtc;
        db.SaveChanges();
        return marked.Count;
    }
}
