/*
 * Reads catalogue reference data for import validation and for export, and applies a validated
 * import plan back to the database. Each public method creates its own context from the factory
 * and disposes it on return, so the service keeps no state between calls. ApplyAsync runs in one
 * transaction: it upserts profiles, applies price rows, replaces glazing rules per system, moves
 * open orders for reinforcement changes, assigns defaults, then calls
 * DefaultProfileStore.SaveAsync and StulpRuleProposer.AddMissingAsync before committing.
 * FindDefaultChangesAsync runs the same SetRole and AssignDefaults steps on untracked copies to
 * preview default changes without writing anything. A code the plan names that cannot be resolved
 * raises the CatalogChanged exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Catalog;
using RalraRa.Core.Catalog.Import;

namespace RalraRa.Data.Services;

/// <summary>
/// Imports a validated <see cref="CatalogImportPlan"/> into the database.
/// The plan is what the operator saw — the service re-resolves only reference data
/// (systems, bead codes, gaskets) and never parses the Excel file itself.
/// </summary>
public sealed class CatalogImportService
{
    /// <summary>
    /// Case-insensitive ordinal comparer for the in-memory sorts of the export, the same comparison
    /// ApplyAsync uses for code lookups.
    /// </summary>
    private static readonly StringComparer Cmp = StringComparer.OrdinalIgnoreCase;

    /// <summary>
    /// Each method creates and disposes its own short-lived context from this factory.
    /// </summary>
    private readonly IDbContextFactory<RalraRaDbContext> _contextFactory;

    public CatalogImportService(IDbContextFactory<RalraRaDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    /// <summary>Reference data for the import validator.</summary>
    public async Task<CatalogSnapshot> LoadSnapshotAsync(CancellationToken cancellationToken = default)
    {
        // Every query here is read-only and uses AsNoTracking, so nothing loaded is tracked or
        // written back.
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var systemCodes = await db.ProfileSystems
            .AsNoTracking()
            .Select(s => s.Code)
            .ToListAsync(cancellationToken);
        // Archived profiles are included; this one projection feeds two snapshot arguments, the
        // linear item info and the roles.
        var profiles = await db.Profiles
            .AsNoTracking()
            .Select(p => new
            {
                SystemCode = p.ProfileSystem.Code,
                p.Code,
                p.WeightKgPerM,
                p.PriceUnit,
                p.IsArchived,
                p.Role,
            })
            .ToListAsync(cancellationToken);
        // A subset of the system codes, limited to systems whose kind is CurtainWall.
        var curtainWallSystemCodes = await db.ProfileSystems
            .AsNoTracking()
            .Where(s => s.Kind == SystemKind.CurtainWall)
            .Select(s => s.Code)
            .ToListAsync(cancellationToken);
        // Hardware without a system gets a null SystemCode rather than failing the projection.
        var hardware = await db.Hardware
            .AsNoTracking()
            .Select(h => new
            {
                h.Code,
                h.Kind,
                h.Unit,
                SystemCode = h.ProfileSystem == null ? null : h.ProfileSystem.Code,
                h.IsArchived,
            })
            .ToListAsync(cancellationToken);
        var reinforcements = await db.Reinforcements
            .AsNoTracking()
            .Select(r => new
            {
                r.Code,
                r.WeightKgPerM,
                r.PriceUnit,
                r.IsArchived,
            })
            .ToListAsync(cancellationToken);
        var glassCodes = await db.Glass
            .AsNoTracking()
            .Select(g => g.Code)
            .ToListAsync(cancellationToken);
        // Queries the hardware table again for codes only, archived items included.
        var hardwareCodes = await db.Hardware
            .AsNoTracking()
            .Select(h => h.Code)
            .ToListAsync(cancellationToken);

        // The profile projection is enumerated twice, once as (system, code, info) and once as
        // (system, code, role).
        return new CatalogSnapshot(
            systemCodes,
            profiles.Select(p => (p.SystemCode, p.Code, new LinearItemInfo(p.WeightKgPerM, p.PriceUnit, p.IsArchived))),
            reinforcements.Select(r => (r.Code, new LinearItemInfo(r.WeightKgPerM, r.PriceUnit, r.IsArchived))),
            glassCodes,
            hardwareCodes,
            profiles.Select(p => (p.SystemCode, p.Code, p.Role)),
            hardware.Select(
                h => (h.Code, new HardwareInfo(h.Kind, h.Unit, h.SystemCode, h.IsArchived))),
            curtainWallSystemCodes);
    }

    /// <summary>
    /// The catalogue as it stands, for export: profiles, prices of reinforcements,
    /// glasses and hardware, the known system and reinforcement codes, and the glazing rules.
    /// </summary>
    public async Task<CatalogExportData> LoadExportDataAsync(CancellationToken cancellationToken = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Sorting happens in memory after loading, so Cmp decides the order rather than the
        // database collation; the default flag is exported only for profiles that are not
        // archived.
        var profiles = (await db.Profiles
                .AsNoTracking()
                .Include(p => p.ProfileSystem)
                .Include(p => p.Reinforcement)
                .ToListAsync(cancellationToken))
            .OrderBy(p => p.ProfileSystem.Code, Cmp)
            .ThenBy(p => p.Code, Cmp)
            .Select(p => new ProfileExportRow(
                p.ProfileSystem.Code,
                p.Code,
                p.Name,
                p.Role,
                p.FaceWidthMm,
                p.DepthMm,
                p.WeightKgPerM,
                p.Price.Amount,
                p.Price.Currency,
                p.PriceUnit,
                p.Reinforcement?.Code,
                p.IsDefault && !p.IsArchived))
            .ToList();

        // Rows go in a fixed order, reinforcements then glass then hardware, each sorted by code;
        // the system code is always null, and only reinforcements carry a price unit.
        var prices = new List<PriceExportRow>();
        prices.AddRange(
            (await db.Reinforcements.AsNoTracking().ToListAsync(cancellationToken))
            .OrderBy(r => r.Code, Cmp)
            .Select(r => new PriceExportRow(
                PriceTargetType.Reinforcement, null, r.Code, r.Name, r.Price.Amount, r.Price.Currency, r.PriceUnit)));
        prices.AddRange(
            (await db.Glass.AsNoTracking().ToListAsync(cancellationToken))
            .OrderBy(g => g.Code, Cmp)
            .Select(g => new PriceExportRow(
                PriceTargetType.Glass, null, g.Code, g.Name, g.PricePerM2.Amount, g.PricePerM2.Currency, null)));
        prices.AddRange(
            (await db.Hardware.AsNoTracking().ToListAsync(cancellationToken))
            .OrderBy(h => h.Code, Cmp)
            .Select(h => new PriceExportRow(
                PriceTargetType.Hardware, null, h.Code, h.Name, h.Price.Amount, h.Price.Currency, null)));

        var systemCodes = (await db.ProfileSystems
                .AsNoTracking()
                .Select(s => s.Code)
                .ToListAsync(cancellationToken))
            .Order(Cmp)
            .ToList();
        // Unlike the system codes, archived reinforcements are left out of this list.
        var reinforcementCodes = (await db.Reinforcements
                .AsNoTracking()
                .Where(r => !r.IsArchived)
                .Select(r => r.Code)
                .ToListAsync(cancellationToken))
            .Order(Cmp)
            .ToList();

        // Id-to-code maps let glazing rules, which store ids, be exported by code.
        var systemsById = await db.ProfileSystems
            .AsNoTracking()
            .ToDictionaryAsync(s => s.Id, s => s.Code, cancellationToken);
        var profileCodes = await db.Profiles
            .AsNoTracking()
            .ToDictionaryAsync(p => p.Id, p => p.Code, cancellationToken);
        var hardwareCodes = await db.Hardware
            .AsNoTracking()
            .ToDictionaryAsync(h => h.Id, h => h.Code, cancellationToken);
        // Rules are sorted by system code, then FromMm, then ToMm; a null bead or gasket id
        // exports as a null code.
        var glazing = (await db.GlazingRules.AsNoTracking().ToListAsync(cancellationToken))
            .OrderBy(r => systemsById[r.ProfileSystemId], Cmp)
            .ThenBy(r => r.FromMm)
            .ThenBy(r => r.ToMm)
            .Select(r => new GlazingExportRow(
                systemsById[r.ProfileSystemId],
                r.FromMm,
                r.ToMm,
                r.BeadProfileId is { } beadId ? profileCodes[beadId] : null,
                r.InnerGasketId is { } innerId ? hardwareCodes[innerId] : null,
                r.OuterGasketId is { } outerId ? hardwareCodes[outerId] : null))
            .ToList();

        return new CatalogExportData(profiles, prices, systemCodes, reinforcementCodes, glazing);
    }

    /// <summary>
    /// Applies <paramref name="plan"/> in one transaction. Profiles the plan touches
    /// are inserted or updated in place — ids survive, so quote lines keep their
    /// snapshots and stay reproducible byte for byte.
    /// Thrown when the catalogue changed between validation and apply —
    /// the operator re-validates.
    ///
    /// <paramref name="changes"/> are the reinforcement price changes the operator
    /// confirmed; their moves of open orders are recorded in the same
    /// transaction, so the audit trail and the prices always agree. <paramref name="moveOrderIds"/>
    /// narrows that move to the offers the operator ticked; the full rule is
    /// <see cref="ReinforcementChangeService.MoveOpenOrdersAsync"/>.
    /// </summary>
    public async Task<CatalogImportResult> ApplyAsync(
        CatalogImportPlan plan,
        IReadOnlyCollection<ReinforcementChange>? changes = null,
        IReadOnlyCollection<int>? moveOrderIds = null,
        CancellationToken cancellationToken = default)
    {
        // All work below shares one context and one transaction; a throw before CommitAsync leaves
        // the transaction uncommitted when it is disposed.
        ArgumentNullException.ThrowIfNull(plan);
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        await using var transaction = await db.Database.BeginTransactionAsync(cancellationToken);

        // These entities are tracked, so changes made to them are picked up by the context;
        // ToDictionary throws if two codes differ only by case.
        var systems = (await db.ProfileSystems.ToListAsync(cancellationToken))
            .ToDictionary(s => s.Code, StringComparer.OrdinalIgnoreCase);
        var reinforcements = (await db.Reinforcements.ToListAsync(cancellationToken))
            .ToDictionary(r => r.Code, StringComparer.OrdinalIgnoreCase);
        // Profiles stay in a list because codes are unique only within a system; Find scans it by
        // system id and case-insensitive code, and new profiles are appended so later rows find
        // them. Example: a sheet listing code X twice for one system adds it on the first row
        // (added = 1) and updates it on the second (updated = 1).
        var profiles = await db.Profiles.ToListAsync(cancellationToken);
        // newcomers holds new profiles and those whose role changed; defaults holds profiles the
        // sheet marks MakeDefault.
        var newcomers = new List<Profile>();
        var defaults = new List<Profile>();
        Profile? Find(int systemId, string code) => profiles.FirstOrDefault(
            p => p.ProfileSystemId == systemId && StringComparer.OrdinalIgnoreCase.Equals(p.Code, code));

        // These counters become the CatalogImportResult.
        var added = 0;
        var updated = 0;
        var prices = 0;
        foreach (var item in plan.Profiles)
        {
            // A system that vanished since validation aborts the whole import.
            var system = systems.GetValueOrDefault(item.SystemCode) ?? throw CatalogChanged(item.SystemCode);
            var profile = Find(system.Id, item.Code);
            if (profile is null)
            {
                // The new profile has no Id yet, but Find matches on ProfileSystemId and Code,
                // which are both set here.
                profile = new Profile { ProfileSystemId = system.Id, Code = item.Code };
                db.Profiles.Add(profile);
                profiles.Add(profile);
                newcomers.Add(profile);
                added++;
            }
            else
            {
                updated++;
            }

            // Every field is overwritten from the sheet; SetRole reads the old role before it
            // replaces it, so it must run before anything else changes Role.
            profile.Name = item.Name;
            SetRole(profile, item, newcomers, defaults);
            profile.FaceWidthMm = item.FaceWidthMm;
            profile.DepthMm = item.DepthMm;
            profile.WeightKgPerM = item.WeightKgPerM;
            profile.Price = item.Price;
            profile.PriceUnit = item.PriceUnit;
            // A null reinforcement code clears the link; an unknown code aborts the import.
            profile.ReinforcementId = item.ReinforcementCode is null
                ? null
                : (reinforcements.GetValueOrDefault(item.ReinforcementCode)
                   ?? throw CatalogChanged(item.ReinforcementCode)).Id;
        }

        // Prices of existing profiles, reinforcements, glasses and hardware.
        if (plan.Prices.Count > 0)
        {
            // Glass and hardware are loaded only when there are price rows to apply.
            var glass = (await db.Glass.ToListAsync(cancellationToken))
                .ToDictionary(g => g.Code, StringComparer.OrdinalIgnoreCase);
            var hardware = (await db.Hardware.ToListAsync(cancellationToken))
                .ToDictionary(h => h.Code, StringComparer.OrdinalIgnoreCase);
            foreach (var item in plan.Prices)
            {
                switch (item.Type)
                {
                    case PriceTargetType.Profile:
                        // Find searches the updated list, so a price row may target a profile
                        // created earlier in this same plan.
                        var system = systems.GetValueOrDefault(item.SystemCode!)
                            ?? throw CatalogChanged(item.SystemCode!);
                        var target = Find(system.Id, item.Code) ?? throw CatalogChanged(item.Code);
                        target.Price = item.Price;
                        // A null price unit keeps the current unit; glass and hardware rows set
                        // only the price.
                        target.PriceUnit = item.PriceUnit ?? target.PriceUnit;
                        break;
                    case PriceTargetType.Reinforcement:
                        var reinforcement = reinforcements.GetValueOrDefault(item.Code)
                            ?? throw CatalogChanged(item.Code);
                        reinforcement.Price = item.Price;
                        reinforcement.PriceUnit = item.PriceUnit ?? reinforcement.PriceUnit;
                        break;
                    case PriceTargetType.Glass:
                        (glass.GetValueOrDefault(item.Code) ?? throw CatalogChanged(item.Code)).PricePerM2 = item.Price;
                        break;
                    case PriceTargetType.Hardware:
                        (hardware.GetValueOrDefault(item.Code) ?? throw CatalogChanged(item.Code)).Price = item.Price;
                        break;
                    default:
                        // Rejects a price target type that has no case above.
                        throw new ArgumentOutOfRangeException(nameof(plan), item.Type, null);
                }

                // Counts every price row applied, whatever its type.
                prices++;
            }
        }

        // Glazing rules: replaced wholesale per system present in the sheet.
        var glazingRows = await ApplyGlazingAsync(db, plan, systems, profiles, cancellationToken);

        // A reinforcement's new price reaches the open orders, in the same
        // transaction the price belongs to.
        await ReinforcementChangeService.MoveOpenOrdersAsync(
            db, changes ?? Array.Empty<ReinforcementChange>(), moveOrderIds ?? Array.Empty<int>(), cancellationToken);

        // Defaults are assigned only after every profile row has run, so all role changes and
        // newcomers are known.
        AssignDefaults(profiles, newcomers, defaults);
        await DefaultProfileStore.SaveAsync(db, cancellationToken);

        // Stulp rules missing for the systems the sheet touched are added.
        await StulpRuleProposer.AddMissingAsync(
            db, plan.Profiles.Select(p => systems[p.SystemCode].Id).Distinct().ToList(), cancellationToken);

        // Commit is reached only if every step above succeeded.
        await transaction.CommitAsync(cancellationToken);
        // glazingRows is the number of glazing rows in the plan, not the number of rules deleted.
        return new CatalogImportResult(added, updated, prices, glazingRows);
    }

    /// <summary>
    /// For each system in plan.GlazingSystems, deletes that system's rules and adds the plan's rows
    /// for it; systems not listed keep their rules. Beads are looked up in the in-memory profile
    /// list and set through navigation properties, so a bead added earlier in this plan resolves
    /// even though it has no Id yet. Gaskets are looked up by code across all hardware, whatever
    /// their system.
    /// </summary>
    private static async Task<int> ApplyGlazingAsync(
        RalraRaDbContext db,
        CatalogImportPlan plan,
        Dictionary<string, ProfileSystem> systems,
        List<Profile> profiles,
        CancellationToken cancellationToken)
    {
        // With no glazing rows nothing is deleted, even for systems listed in GlazingSystems.
        if (plan.Glazing.Count == 0)
        {
            return 0;
        }

        var hardware = (await db.Hardware.ToListAsync(cancellationToken))
            .ToDictionary(h => h.Code, StringComparer.OrdinalIgnoreCase);
        foreach (var systemCode in plan.GlazingSystems)
        {
            var system = systems.GetValueOrDefault(systemCode) ?? throw CatalogChanged(systemCode);
            var existing = await db.GlazingRules
                .Where(r => r.ProfileSystemId == system.Id)
                .ToListAsync(cancellationToken);
            db.GlazingRules.RemoveRange(existing);
            foreach (var item in plan.Glazing.Where(g => StringComparer.OrdinalIgnoreCase.Equals(g.SystemCode, systemCode)))
            {
                db.GlazingRules.Add(
                    new GlazingRule
                    {
                        ProfileSystemId = system.Id,
                        FromMm = item.FromMm,
                        ToMm = item.ToMm,
                        BeadProfile = item.BeadCode is null
                            ? null
                            : profiles.FirstOrDefault(
                                p =>
                                    p.ProfileSystemId == system.Id
                                    && StringComparer.OrdinalIgnoreCase.Equals(p.Code, item.BeadCode))
                              ?? throw CatalogChanged(item.BeadCode),
                        InnerGasket = item.InnerGasketCode is null
                            ? null
                            : hardware.GetValueOrDefault(item.InnerGasketCode) ?? throw CatalogChanged(item.InnerGasketCode),
                        OuterGasket = item.OuterGasketCode is null
                            ? null
                            : hardware.GetValueOrDefault(item.OuterGasketCode) ?? throw CatalogChanged(item.OuterGasketCode),
                    });
            }
        }

        // Returns the count of plan rows, which matches the rules added only when every row's
        // system is in GlazingSystems.
        return plan.Glazing.Count;
    }

    /// <summary>
    /// Which default profiles the import would change: for every system and role, the
    /// current default against the one it would have once <paramref name="items"/> are
    /// applied. Only roles that have a default today are reported.
    /// </summary>
    public async Task<IReadOnlyList<DefaultChange>> FindDefaultChangesAsync(
        IReadOnlyCollection<ProfileImportItem> items,
        CancellationToken cancellationToken = default)
    {
        // The context is untracked and never saved; new Profile objects exist only in memory, so
        // this is a preview only.
        ArgumentNullException.ThrowIfNull(items);
        await using var db = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Ordering systems by code makes the result come out grouped by system, then in the order
        // of DefaultProfiles.Roles.
        var systems = await db.ProfileSystems.AsNoTracking().OrderBy(s => s.Code).ToListAsync(cancellationToken);
        var profiles = await db.Profiles.AsNoTracking().ToListAsync(cancellationToken);
        // Today's defaults are captured before any sheet row is replayed.
        var currentDefaults = systems
            .SelectMany(s => DefaultProfiles.Roles.Select(r => (System: s, Role: r, Current: DefaultProfiles.Of(profiles.Where(p => p.ProfileSystemId == s.Id), r)?.Code)))
            .ToList();
        var newcomers = new List<Profile>();
        var defaults = new List<Profile>();
        foreach (var item in items)
        {
            // Unlike ApplyAsync, an unknown system is skipped here rather than thrown.
            var system = systems.FirstOrDefault(s => StringComparer.OrdinalIgnoreCase.Equals(s.Code, item.SystemCode));
            if (system is null)
            {
                continue;
            }

            var profile = profiles.FirstOrDefault(
                p => p.ProfileSystemId == system.Id
                     && StringComparer.OrdinalIgnoreCase.Equals(p.Code, item.Code));
            if (profile is null)
            {
                profile = new Profile { ProfileSystemId = system.Id, Code = item.Code };
                profiles.Add(profile);
                newcomers.Add(profile);
            }

            // The same SetRole and AssignDefaults calls as ApplyAsync, so the preview follows the
            // same rules; only roles and MakeDefault matter here, and prices and glazing are
            // ignored.
            SetRole(profile, item, newcomers, defaults);
        }

        AssignDefaults(profiles, newcomers, defaults);

        // Reports a role only if it has a default now and that code differs afterwards; the new
        // code may be null. A role with no default today is not reported even if it gains one.
        // Example: system S, role R, default A; if A's role changes and B becomes the default, the
        // row is (S, R, A, B).
        return currentDefaults
            .Where(d =>
                d.Current is not null
                && d.Current != DefaultProfiles.Of(profiles.Where(p => p.ProfileSystemId == d.System.Id), d.Role)?.Code)
            .Select(d => new DefaultChange(
                d.System.Code,
                d.Role,
                d.Current!,
                DefaultProfiles.Of(profiles.Where(p => p.ProfileSystemId == d.System.Id), d.Role)?.Code))
            .ToList();
    }

    /// <summary>
    /// Sets a profile's role and queues it as a default when the sheet asks for it.
    /// A profile whose role changes loses its default flag and is treated like a
    /// newcomer when the defaults are assigned.
    /// </summary>
    private static void SetRole(Profile profile, ProfileImportItem item, List<Profile> newcomers, List<Profile> defaults)
    {
        // The Contains check keeps a profile from being queued twice, for instance when it was
        // just created or appears twice in the sheet. Clearing IsDefault means a profile whose
        // role changed cannot stay the default of its old role.
        if (profile.Role != item.Role && !newcomers.Contains(profile))
        {
            profile.IsDefault = false;
            newcomers.Add(profile);
        }

        profile.Role = item.Role;
        // A profile listed twice with MakeDefault is queued twice.
        if (item.MakeDefault)
        {
            defaults.Add(profile);
        }
    }

    private static void AssignDefaults(List<Profile> profiles, List<Profile> newcomers, List<Profile> defaults)
    {
        // Archived profiles are never made default; the explicit choices are applied in sheet
        // order before the newcomers are handled.
        foreach (var profile in defaults.Where(p => !p.IsArchived))
        {
            DefaultProfiles.Assign(profiles, profile);
        }

        DefaultProfiles.AssignNewcomers(profiles, newcomers);
    }

    /// <summary>
    /// Used for every kind of unresolved code, whether a system, profile, reinforcement, glass or
    /// hardware; the message names the code and asks the operator to validate again.
    /// </summary>
    private static InvalidOperationException CatalogChanged(string code) =>
        new(
            $"Catalogue changed after the import was validated: '{code}' no longer exists. "
            + "Validate the file again.");
}
