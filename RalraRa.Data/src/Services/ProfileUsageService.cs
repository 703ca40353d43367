using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Catalog;
using RalraRa.Core.Catalog.Import;
using RalraRa.Core.Constructions;
using RalraRa.Core.Cutting;
using RalraRa.Core.Orders;
using RalraRa.Core.Snapshots;

namespace RalraRa.Data.Services;

/// <summary>
/// What a set of catalog edits would report or change: dependent orders before a role
/// change, and orders and history that reference a profile being renamed.
/// </summary>
public sealed class ProfileUsageService
{
    private readonly IDbContextFactory<RalraRaDbContext> _dbFactory;

    public ProfileUsageService(IDbContextFactory<RalraRaDbContext> dbFactory) => _dbFactory = dbFactory;

    /// <summary>
    /// Orders with a construction that uses the given profile.
    /// </summary>
    public async Task<IReadOnlyList<OrderUse>> FindOrdersAsync(string systemCode, string profileCode,
        CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        return await FindOrdersAsync(db, c => ProfileUsage.Uses(c, systemCode, profileCode), cancellationToken);
    }

    /// <summary>
    /// Whether a catalog profile appears on either side of a profile rule.
    /// </summary>
    public async Task<bool> IsInRulesAsync(int profileId, CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        return await db.ProfileRules.AnyAsync(
            r => r.FrameProfileId == profileId || r.TargetProfileId == profileId, cancellationToken);
    }

    /// <summary>
    /// Orders with a construction of the given system, whatever profiles it uses.
    /// </summary>
    public async Task<IReadOnlyList<OrderUse>> FindSystemOrdersAsync(string systemCode,
        CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        return await FindOrdersAsync(db, c => ConstructionCatalog.SameCode(c.SystemCode, systemCode), cancellationToken);
    }

    /// <summary>
    /// Profiles whose role or face width the given import rows would change, each with the
    /// recalculated orders that use it. Rows for unknown profiles and cosmetic edits
    /// produce nothing.
    /// </summary>
    public async Task<IReadOnlyList<ProfileImpact>> FindImpactsAsync(
        IEnumerable<ProfileImportItem> items, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(items);
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        // The whole profile table is loaded once with its system so each import row is matched in
        // memory by system and profile code, using the catalog's code comparison.
        var profiles = await db.Profiles.AsNoTracking().Include(p => p.ProfileSystem).ToListAsync(cancellationToken);
        var result = new List<ProfileImpact>();
        foreach (var item in items)
        {
            var old = profiles.FirstOrDefault(p =>
                ConstructionCatalog.SameCode(p.ProfileSystem.Code, item.SystemCode) && ConstructionCatalog.SameCode(p.Code, item.Code));
            // Only a change of role or face width counts as an impact; a row with the same role
            // and width is cosmetic, and a row matching no stored profile is skipped.
            if (old is null || (old.Role == item.Role && old.FaceWidthMm == item.FaceWidthMm)) continue;
            // Reuses the open context for every row; only recalculated orders are reported, so a
            // profile used only by orders not yet recalculated yields no impact.
            var orders = (await FindOrdersAsync(db, c => ProfileUsage.Uses(c, item.SystemCode, item.Code),
                cancellationToken)).Where(o => o.IsRecalculated).ToList();
            if (orders.Count > 0) result.Add(new ProfileImpact(old, item.Role, item.FaceWidthMm, orders));
        }
        return result;
    }

    /// <summary>
    /// Renames a profile code in the stored order constructions, the order snapshots and
    /// the offcuts other than created ones. The caller saves.
    /// </summary>
    public static async Task RenameProfileAsync(RalraRaDbContext db, string systemCode,
        string oldCode, string newCode, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(db);
        await ChangeItemsAsync(db, c => ProfileUsage.RenameProfile(c, systemCode, oldCode, newCode), cancellationToken);
        await ChangeSnapshotsAsync(db, f => FrozenCatalogBuilder.RenameProfile(f, systemCode, oldCode, newCode), cancellationToken);
        // Reinforcement offcuts hold a reinforcement code, not a profile code; only the profile
        // kinds are renamed, and the code match is done in memory after loading.
        foreach (var offcut in await db.Offcuts.Where(o => o.Kind != CutMaterialKind.Reinforcement).ToListAsync(cancellationToken))
            if (ConstructionCatalog.SameCode(offcut.SystemCode, systemCode) && ConstructionCatalog.SameCode(offcut.Code, oldCode)) offcut.Code = newCode;
    }

    /// <summary>
    /// As <see cref="RenameProfileAsync"/>, for a system code. The caller saves.
    /// </summary>
    public static async Task RenameSystemAsync(RalraRaDbContext db, string oldCode, string newCode,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(db);
        await ChangeItemsAsync(db, c =>
        {
            var hit = ConstructionCatalog.SameCode(c.SystemCode, oldCode);
            // Returning whether the code matched tells ChangeItemsAsync to reserialize only the
            // constructions that actually changed.
            c.SystemCode = hit ? newCode : c.SystemCode;
            return hit;
        }, cancellationToken);
        await ChangeSnapshotsAsync(db, f => FrozenCatalogBuilder.RenameSystem(f, oldCode, newCode), cancellationToken);
        // Unlike the profile rename, every offcut is considered here, created ones included.
        foreach (var offcut in await db.Offcuts.ToListAsync(cancellationToken))
            if (ConstructionCatalog.SameCode(offcut.SystemCode, oldCode)) offcut.SystemCode = newCode;
    }

    internal static async Task ChangeItemsAsync(RalraRaDbContext db,
        Func<Construction, bool> change, CancellationToken cancellationToken)
    {
        foreach (var item in await db.OrderItems.ToListAsync(cancellationToken))
        {
            // Rows whose JSON does not parse are neither rewritten nor reported.
            var construction = TryRead(item.ConstructionJson); // corrupt JSON is left as is
            if (construction is null || !change(construction)) continue;
            // Only changed constructions are written back, so untouched rows stay unmodified in
            // the tracker and are not saved.
            item.ConstructionJson = ConstructionSerializer.Serialize(construction);
        }
    }

    internal static async Task ChangeSnapshotsAsync(RalraRaDbContext db,
        Func<FrozenCatalog, FrozenCatalog> change, CancellationToken cancellationToken)
    {
        foreach (var stored in await db.OrderSnapshots.ToListAsync(cancellationToken))
        {
            // The snapshot is rewritten even when the change returns an equal catalog; a body that
            // fails to read is left unchanged.
            try { stored.Write(change(stored.Read())); }
            catch (FrozenCatalogFormatException) { } // corrupt bodies keep their row
        }
    }

    /// <summary>Moves the single default profile to the given one and saves.</summary>
    public async Task SetDefaultAsync(int profileId, CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        var profiles = await db.Profiles.ToListAsync(cancellationToken);
        // Single throws when the id is unknown, so nothing is assigned or saved in that case.
        DefaultProfiles.Assign(profiles, profiles.Single(p => p.Id == profileId));
        await DefaultProfileStore.SaveAsync(db, cancellationToken);
    }

    /// <summary>
    /// Archives or restores a profile. A restored profile is offered the default roles
    /// as a newcomer among the whole catalog.
    /// </summary>
    public async Task SetArchivedAsync(int profileId, bool archived,
        CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        // SingleAsync throws for an unknown id before any change is made.
        var profile = await db.Profiles.SingleAsync(p => p.Id == profileId, cancellationToken);
        profile.IsArchived = archived;
        if (!archived)
            DefaultProfiles.AssignNewcomers(await db.Profiles.ToListAsync(cancellationToken), [profile]);
        // Archiving alone does not reassign defaults here; the save covers both the flag and any
        // default moves.
        await DefaultProfileStore.SaveAsync(db, cancellationToken);
    }

    internal static async Task<IReadOnlyList<OrderUse>> FindOrdersAsync(RalraRaDbContext db,
        Func<Construction, bool> uses, CancellationToken cancellationToken)
    {
        // Orders and items are read untracked and only the needed columns are projected, because
        // the filter runs in memory on deserialized constructions and cannot be translated to SQL.
        var items = await db.Orders.AsNoTracking()
            .SelectMany(o => o.Items, (o, i) => new { o.Id, o.Number, o.Status, i.ConstructionJson })
            .ToListAsync(cancellationToken);
        // Rows whose JSON fails to parse are skipped rather than failing the query. Several items
        // of one order collapse to one entry through Distinct, which relies on OrderUse comparing
        // by value; the list is sorted by number with ordinal comparison so the order is stable
        // regardless of culture.
        return items.Where(i => TryRead(i.ConstructionJson) is { } construction && uses(construction))
            .Select(i => new OrderUse(i.Id, i.Number, i.Status))
            .Distinct().OrderBy(u => u.Number, StringComparer.Ordinal).ToList();
    }

    internal static Construction? TryRead(string json)
    {
        try { return ConstructionSerializer.Deserialize(json); }
        catch (ConstructionFormatException) { return null; }
    }
}
