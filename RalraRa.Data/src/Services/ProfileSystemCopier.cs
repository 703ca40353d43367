/*
 * Copies a profile system into a new system with a caller-given code and name, and returns the new
 * system's id. CopyAsync reads the source graph untracked and rebuilds each entity through
 * CopyScalars, leaving out keys and foreign keys. It then reconnects the copies through navigation
 * properties and maps from old ids to new entities. The source system's hardware gets new codes
 * that are unique against every existing hardware code, and glazing rules point at the copied
 * gaskets where those exist. Everything is written in one SaveChangesAsync call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Catalog;

namespace RalraRa.Data.Services;

// The admin copy operation for a profile system: every profile with all its colours and
// prices, every rule and glazing rule, and the hardware that belongs to the system.
public static class ProfileSystemCopier
{
    /// <summary>
    /// Joins the hardware code and the new system code, so "G1" and "SYS2" give "G1-SYS2", then
    /// cuts the result to the Code column length.
    /// </summary>
    public static string HardwareCode(string sourceCode, string newSystemCode)
        => Truncate(sourceCode + "-" + newSystemCode, CatalogLimits.CodeMaxLength);

    public static async Task<int> CopyAsync(RalraRaDbContext db, int sourceId,
        string newCode, string newName, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(db);
        ArgumentException.ThrowIfNullOrWhiteSpace(newCode);
        ArgumentException.ThrowIfNullOrWhiteSpace(newName);

        // Untracked, with each collection loaded in its own query; SingleAsync throws when no
        // system has sourceId.
        var source = await db.ProfileSystems
            .AsNoTracking().AsSplitQuery()
            .Include(s => s.Profiles).ThenInclude(p => p.ColorPrices)
            .Include(s => s.Rules)
            .Include(s => s.GlazingRules)
            .SingleAsync(s => s.Id == sourceId, cancellationToken);

        var hardware = await db.Hardware.AsNoTracking()
            .Where(h => h.ProfileSystemId == sourceId)
            .ToListAsync(cancellationToken);
        // Existing codes in any system, so a hardware code is always owned by exactly one.
        var codes = (await db.Hardware.Select(h => h.Code).ToListAsync(cancellationToken))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Id is skipped so the database assigns a new key; every other value or string property,
        // including any other foreign key, carries over.
        var copy = CopyScalars(source, new ProfileSystem(), "Id");
        copy.Code = newCode.Trim();
        copy.Name = newName.Trim();

        var profileMap = new Dictionary<int, Profile>();
        foreach (var profile in source.Profiles)
        {
            var target = CopyScalars(profile, new Profile(), "Id", "ProfileSystemId");
            foreach (var price in profile.ColorPrices)
                target.ColorPrices.Add(CopyScalars(price, new ProfileColorPrice(), "Id", "ProfileId"));
            copy.Profiles.Add(target);
            // Maps the source profile id to its copy so rules and bead profiles can point at the
            // new profiles; a referenced id that is not among the source's profiles makes the
            // lookup throw.
            profileMap[profile.Id] = target;
        }
        foreach (var rule in source.Rules)
        {
            var target = CopyScalars(rule, new ProfileRule(),
                "Id", "ProfileSystemId", "FrameProfileId", "TargetProfileId");
            // The id columns were skipped above; setting the navigation lets EF fill them with the
            // copied profile's key when saving.
            target.FrameProfile = rule.FrameProfileId is { } f ? profileMap[f] : null;
            target.TargetProfile = rule.TargetProfileId is { } t ? profileMap[t] : null;
            copy.Rules.Add(target);
        }

        db.ProfileSystems.Add(copy);

        // Hardware always travels with copied glazing rules: without it the rule would keep
        // pointing at the previous system's gaskets.
        var hardwareMap = new Dictionary<int, Hardware>();
        foreach (var h in hardware)
        {
            var target = CopyScalars(h, new Hardware(), "Id", "ProfileSystemId");
            // UniqueCode adds each chosen code to the set, so two hardware items copied in this
            // call can't receive the same code either.
            target.Code = UniqueCode(HardwareCode(h.Code, copy.Code), codes);
            target.ProfileSystem = copy;
            db.Hardware.Add(target);
            hardwareMap[h.Id] = target;
        }

        foreach (var rule in source.GlazingRules)
        {
            var rowCopy = new GlazingRule
            {
                FromMm = rule.FromMm, ToMm = rule.ToMm,
                BeadProfile = rule.BeadProfileId is { } b ? profileMap[b] : null,
            };
            // When the gasket is among this system's hardware, the copy's navigation is set;
            // otherwise the source gasket id is kept as is, and a null id stays null.
            SetGasket(rule.InnerGasketId, id => rowCopy.InnerGasketId = id,
                h => rowCopy.InnerGasket = h);
            SetGasket(rule.OuterGasketId, id => rowCopy.OuterGasketId = id,
                h => rowCopy.OuterGasket = h);
            copy.GlazingRules.Add(rowCopy);

            void SetGasket(int? sourceId, Action<int?> setId, Action<Hardware> setCopy)
            {
                if (sourceId is { } s && hardwareMap.TryGetValue(s, out var target))
                    setCopy(target);
                else
                    setId(sourceId); // a gasket outside this system: keep the reference
            }
        }

        await db.SaveChangesAsync(cancellationToken);
        // Read after saving, when EF has filled in the generated key.
        return copy.Id;
    }

    // Every scalar column copies itself.
    // Navigation properties are skipped, string and value-type properties carry over.
    internal static T CopyScalars<T>(T from, T to, params string[] skip) where T : class
    {
        foreach (var p in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (p is not { CanRead: true, CanWrite: true }) continue;
            // Nullable value types count as value types, so optional ids and numbers are copied
            // too; collections and entity references are left alone.
            if (!(p.PropertyType.IsValueType || p.PropertyType == typeof(string))) continue;
            // Names match case-sensitively.
            if (skip.Contains(p.Name)) continue;
            p.SetValue(to, p.GetValue(from));
        }
        return to;
    }

    // X, X-2, X-3 ... within the length the Code column holds.
    private static string UniqueCode(string code, HashSet<string> taken)
    {
        var candidate = code;
        // HashSet.Add returns false for a taken code and reserves a free one. With "G1-S" taken,
        // the loop tries "G1-S-2", then "G1-S-3"; the base is trimmed so the suffix still fits.
        for (var n = 2; !taken.Add(candidate); n++)
        {
            var suffix = $"-{n}";
            candidate = Truncate(code, CatalogLimits.CodeMaxLength - suffix.Length) + suffix;
        }
        return candidate;
    }

    private static string Truncate(string text, int length)
        => text.Length <= length ? text : text[..length];
}
