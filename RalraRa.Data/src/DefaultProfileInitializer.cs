#nullable enable
using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Catalog;

namespace RalraRa.Data;

/// <summary>
/// Marks the catalog profiles of the default set, per profile system — once, guarded by
/// the company settings' own timestamp.
/// </summary>
public static class DefaultProfileInitializer
{
    /// <summary>
    /// <paramref name="db"/> is already migrated. Returns how many records were
    /// marked — 0 on every repeat.
    /// </summary>
    public static int Run(RalraRaDbContext db, DateTime nowUtc)
    {
        ArgumentNullException.ThrowIfNull(db);

        // Single throws when the company row is missing, so EnsureCompanySettings has to run
        // first.
        var company = db.CompanySettings.Single(c => c.Id == 1);
        if (company.DefaultProfilesSetAtUtc is not null)
        {
            return 0;
        }

        var catalog = db.Profiles.ToList();

        // Defaults are picked inside each profile system, so every system can get its own default
        // set.
        var marked = catalog
            .GroupBy(profile => profile.ProfileSystemId)
            .SelectMany(DefaultProfiles.Missing)
            .ToList();

        marked.ForEach(missing => missing.Used.IsDefault = true);

        // The timestamp is set even when nothing is marked, so a later import does not change the
        // defaults on its own.
        company.DefaultProfilesSetAtUtc = nowUtc;
        db.SaveChanges();
        return marked.Count;
    }
}
