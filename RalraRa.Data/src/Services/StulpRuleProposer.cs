/*
 * For each listed system that has a Stulp-role profile, loads its profiles and rules, adds the
 * rules StulpDefaults.MissingRules reports missing, and saves per system.
 */
using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Catalog;

namespace RalraRa.Data.Services;

public static class StulpRuleProposer
{
    public static async Task AddMissingAsync(RalraRaDbContext db, IReadOnlyCollection<int> systemIds, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(db);
        ArgumentNullException.ThrowIfNull(systemIds);
        foreach (var systemId in systemIds)
        {
            var profiles = await db.Profiles.Where(p => p.ProfileSystemId == systemId).ToListAsync(cancellationToken);
            // A system with no profiles also skips, since All is true on an empty list.
            if (profiles.All(p => p.Role != ProfileRole.Stulp))
                continue;

            var rules = await db.ProfileRules.Where(r => r.ProfileSystemId == systemId).ToListAsync(cancellationToken);
            db.ProfileRules.AddRange(StulpDefaults.MissingRules(profiles, rules));
            // Saved inside the loop, so each system's additions are written before the next system
            // is read.
            await db.SaveChangesAsync(cancellationToken);
        }
    }
}
