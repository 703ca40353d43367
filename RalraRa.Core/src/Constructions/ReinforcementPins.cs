/*
 * Keeps per-construction reinforcement pins, a map from profile code to reinforcement code held in
 * Construction.ReinforcementCodes. ProfileCodes decides which profile codes the construction
 * actually uses. TryGet, Unpinned, Differences and Prune each measure pins against that list, so
 * pins for unused profiles are skipped by those checks and dropped by Prune. Keys are matched
 * through ConstructionCatalog.SameCode, and Set, RenameProfile and Remove keep at most one
 * matching key per profile. The map is created lazily and set back to null when Prune empties it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalraRa.Core.Catalog;

namespace RalraRa.Core.Constructions;

/// <summary>Reinforcement decisions stored on a construction.</summary>
public static class ReinforcementPins
{
    /// <summary>Profile codes for which a construction needs a reinforcement decision.</summary>
    public static IReadOnlyList<string> ProfileCodes(Construction construction)
    {
        ArgumentNullException.ThrowIfNull(construction);
        // Stulps are split nodes too; removing them from dividers makes them count toward the
        // stulp profile only, never toward mullion or transom.
        var stulps = construction.Stulps.ToList();
        var dividers = construction.Nodes.OfType<SplitNode>().Except(stulps).ToList();
        var sashed = construction.Fields.Where(f => f.Fill.HasSash()).ToList();
        static bool Uses(List<SplitNode> dividers, SplitOrientation orientation) =>
            dividers.Any(d => d.Orientation == orientation && d.ProfileCode == null);
        // A construction-level code is included only when some element leaves its own code null
        // and so falls back to it; the frame code is always included. Example: if the only sashed
        // field carries its own code S2, the result holds S2 but not SashProfileCode. Nulls are
        // then dropped, codes trimmed and case variants collapsed, with the frame first.
        return new[] { construction.FrameProfileCode, sashed.Any(f => f.SashProfileCode == null) ? construction.SashProfileCode : null,
            Uses(dividers, SplitOrientation.Vertical) ? construction.MullionProfileCode : null,
            Uses(dividers, SplitOrientation.Horizontal) ? construction.TransomProfileCode : null,
            construction.HasThreshold ? construction.ThresholdProfileCode : null,
            stulps.Count > 0 ? construction.StulpProfileCode : null }
            .Concat(sashed.Select(f => f.SashProfileCode)).Concat(dividers.Select(d => d.ProfileCode))
            .OfType<string>().Select(c => c.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    public static bool TryGet(Construction construction, string profileCode, out string code)
    {
        ArgumentNullException.ThrowIfNull(construction);
        // A missing map reads as having no pins, and the first key that SameCode matches wins.
        foreach (var pin in construction.ReinforcementCodes ?? new SortedDictionary<string, string>())
            if (ConstructionCatalog.SameCode(pin.Key, profileCode)) { code = pin.Value; return true; }
        code = null;
        return false;
    }

    public static void Set(Construction construction, string profileCode, string code)
    {
        ArgumentNullException.ThrowIfNull(construction);
        // Removing first clears any key that SameCode matches but that is spelled differently, so
        // only one pin answers for the profile.
        Remove(construction, profileCode);
        (construction.ReinforcementCodes ??= Empty())[profileCode] = code;
    }

    /// <summary>Pinned collisions only. Every unpinned profile uses its catalog profile default, so defaulting it again cannot disagree.</summary>
    public static IReadOnlyList<(string Profile, string Pinned, string Required)> Differences(Construction construction, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(catalog);
        var system = catalog.FindSystem(construction.SystemCode);
        // Without the system no required reinforcement can be found, so nothing is reported.
        if (system is null) return Array.Empty<(string, string, string)>();
        var differences = new List<(string, string, string)>();
        foreach (var profileCode in ProfileCodes(construction))
        {
            if (!TryGet(construction, profileCode, out var pinned)) continue; // defaults cannot disagree
            var profile = system.Profiles.FirstOrDefault(p => ConstructionCatalog.SameCode(p.Code, profileCode));
            if (profile is not null)
            {
                // A profile without reinforcement gives null, so any non-null pin on it is
                // reported as a difference.
                var required = Of(profile, catalog)?.Code;
                if (!Same(pinned, required)) differences.Add((profileCode, pinned, required));
            }
        }
        return differences;
    }

    /// <summary>
    /// Two nulls count as equal, so a null pin matches a profile that has no reinforcement.
    /// </summary>
    public static bool Same(string a, string b) => (a is null && b is null) || ConstructionCatalog.SameCode(a, b);

    internal static Reinforcement Of(Profile profile, ConstructionCatalog catalog)
    {
        // An attached reinforcement takes precedence over the id, and an id that the catalog lacks
        // throws instead of returning null.
        if (profile.Reinforcement is { } direct) return direct;
        if (profile.ReinforcementId is not { } id) return null;
        return catalog.Reinforcements.FirstOrDefault(r => r.Id == id)
            ?? throw new InvalidOperationException($"Reinforcement of profile '{profile.Code}' was not loaded.");
    }

    /// <summary>Profile codes that need reinforcement but have no pin.</summary>
    internal static List<string> Unpinned(Construction construction) =>
        ProfileCodes(construction).Where(c => !TryGet(construction, c, out _)).ToList();

    /// <summary>Removes pins for profiles the construction no longer uses: defaults cannot be stale.</summary>
    internal static bool Prune(Construction construction)
    {
        var codes = construction.ReinforcementCodes;
        if (codes is null) return false;
        var used = ProfileCodes(construction);
        // The stale keys are collected into a list first, because removing entries while
        // enumerating Keys would throw.
        var stale = codes.Keys.Where(k => !used.Any(u => ConstructionCatalog.SameCode(u, k))).ToList();
        stale.ForEach(k => codes.Remove(k));
        // An emptied map is stored as null, the same state as a construction that never had pins.
        if (codes.Count == 0) construction.ReinforcementCodes = null;
        return stale.Count > 0;
    }

    internal static void RenameProfile(Construction construction, string oldCode, string newCode)
    {
        // An unpinned old code leaves the map unchanged; otherwise the value moves to newCode and
        // overwrites any key the map treats as equal.
        if (!TryGet(construction, oldCode, out var code)) return;
        Remove(construction, oldCode);
        (construction.ReinforcementCodes ??= Empty())[newCode] = code;
    }

    internal static SortedDictionary<string, string> Empty() => new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Removes case variants of <paramref name="profileCode"/>: an overwrite with a new casing must not leave the old pin as a second, diverging answer for the same profile.</summary>
    private static void Remove(Construction construction, string profileCode)
    {
        // With no map the list is empty, so the loop below never touches the null dictionary.
        var stale = construction.ReinforcementCodes?.Keys.Where(k => ConstructionCatalog.SameCode(k, profileCode)).ToList() ?? [];
        foreach (var key in stale) construction.ReinforcementCodes.Remove(key);
    }
}
