namespace RalraRa.Core.Constructions;

using System;
using System.Collections.Generic;
using System.Linq;
using RalraRa.Core.Catalog;

/// <summary>
/// Ein durch das Pinning gesetzter Code eines Bauteils.
/// </summary>
public abstract record PinnedItem(string Code)
{
    /// <summary>Kopie des Pins mit seinem eigenen Typ.</summary>
    public abstract PinnedItem DeepCopy();
}

/// <summary>Hardware-Pin: Schluessel = HardwareKind, dazu der gepinnte Code.</summary>
public sealed record PinnedHardware(HardwareKind Kind, string Code) : PinnedItem(Code)
{
    public override PinnedHardware DeepCopy() => new(this);
}

/// <summary>Verstaerkungs-Pin: Schluessel = Kernprofil-Code, dazu der gepinnte (Stahl-)Code.</summary>
public sealed record PinnedReinforcement(string ProfileCode, string Code) : PinnedItem(Code)
{
    public override PinnedReinforcement DeepCopy() => new(this);
}

/// <summary>
/// Die noch offenen Bedarfe einer Konstruktion: Rollen ohne Profil, Hardware ohne Code und Profile
/// ohne Verstaerkung.
/// </summary>
public sealed record UnpinnedMaterials(
    IReadOnlyList<ProfileRole> Roles,
    IReadOnlyList<HardwareKind> Hardware,
    IReadOnlyList<string> ReinforcedProfiles)
{
    /// <summary>Der Stand ohne Bedarf.</summary>
    public static UnpinnedMaterials None { get; } = new([], [], []);
    /// <summary>
    /// True when Roles, Hardware and ReinforcedProfiles are all empty.
    /// </summary>
    public bool IsEmpty => Roles.Count == 0 && Hardware.Count == 0 && ReinforcedProfiles.Count == 0;
}

/// <summary>
/// Das Pinning: gesetzt wird nur, was die Konstruktion noch nicht selbst bestimmt -- zuerst die Profile
/// je Rolle, danach Hardware je unbestimmtem <see cref="HardwareKind"/> (nur wo der Katalog Hardware
/// fuehrt) und zuletzt die Verstaerkungen. Zuordnungen, die die Geometrie nicht mehr braucht, fallen
/// vorher weg.
/// </summary>
public static class MaterialPinning
{
    /// <summary>
    /// Profile, Hardware und Verstaerkungen pinnen. Rueckgabe: ob etwas gepinnt oder entfernt wurde.
    /// </summary>
    public static bool Pin(Construction construction, ConstructionCatalog catalog)
        => Apply(construction, catalog, out var pruned).Count > 0 || pruned;

    /// <summary>Nur Hardware pinnen, ohne Profile/Verstaerkung.</summary>
    public static bool PinHardware(Construction construction, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(catalog);
        var system = catalog.FindSystem(construction.SystemCode);
        // Unlike Pin, no profiles are set and no stale hardware is pruned first.
        if (system == null || ConstructionProfiles.Resolve(construction, system, []) == null) return false;
        return ApplyHardware(construction, system, catalog).Count > 0;
    }

    /// <summary>Nur Verstaerkungen pinnen, ohne Profile/Hardware.</summary>
    public static bool PinReinforcements(Construction construction, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(catalog);
        var system = catalog.FindSystem(construction.SystemCode);
        // Reinforcements are set without pruning entries the geometry no longer needs.
        if (system == null || ConstructionProfiles.Resolve(construction, system, []) == null) return false;
        return ApplyReinforcements(construction, system, catalog).Count > 0;
    }

    /// <summary>
    /// Nachschau ohne Aenderung: was das Pinning setzen wuerde, an einem Klon abgelesen.
    /// </summary>
    public static IReadOnlyList<PinnedItem> Propose(Construction construction, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(construction);
        // Works on a clone so the caller's construction stays unchanged; whatever was pruned on
        // the clone is discarded.
        return Apply(construction.DeepClone(), catalog, out _);
    }

    /// <summary>Die unbestimmten Bauteilbedarfe des Materials (Rollen/Hardware/Verstaerkungen).</summary>
    public static UnpinnedMaterials Unpinned(Construction construction)
    {
        ArgumentNullException.ThrowIfNull(construction);
        return new(ProfilePinning.Unpinned(construction),
                   UnpinnedHardware(construction),
                   ReinforcementPins.Unpinned(construction));
    }

    /// <summary>
    /// Eine Runde: zuerst die Profile, erst danach Hardware/Verstaerkung.
    /// </summary>
    private static List<PinnedItem> Apply(Construction construction, ConstructionCatalog catalog, out bool pruned)
    {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(catalog);
        pruned = false;
        var pinned = new List<PinnedItem>();
        var system = catalog.FindSystem(construction.SystemCode);
        // Without a known system or resolvable profiles nothing is pinned and pruned stays false.
        if (system == null || ConstructionProfiles.Resolve(construction, system, []) == null) return pinned;
        ProfilePinning.Pin(construction, catalog, pinned);
        // Pruning runs after the profile step, so needs are read from the geometry with the newly
        // pinned profiles. Without hardware in the catalog the stored codes are left untouched.
        pruned = catalog.HasHardware && PruneHardware(construction);
        pinned.AddRange(ApplyHardware(construction, system, catalog));
        // Reinforcements are pruned after the hardware step and before new ones are set, so a
        // stale entry is dropped before the open list is read.
        pruned |= ReinforcementPins.Prune(construction);
        pinned.AddRange(ApplyReinforcements(construction, system, catalog));
        return pinned;
    }

    /// <summary>
    /// Je unbestimmtem Hardwaretyp des Bedarfs das Standardstueck des Systems; ohne Hardware im Katalog
    /// nichts. Jeder Typ erhaelt einen Eintrag, ohne Standardstueck einen leeren.
    /// </summary>
    private static List<PinnedHardware> ApplyHardware(
        Construction construction, ProfileSystem system, ConstructionCatalog catalog)
    {
        var pinned = new List<PinnedHardware>();
        if (!catalog.HasHardware) return pinned;
        foreach (var kind in UnpinnedHardware(construction))
        {
            // A null code is still written and reported: the kind then counts as decided, so later
            // rounds skip it and Unpinned no longer lists it.
            var code = DefaultHardware.Of(catalog.Hardware, system.Id, kind)?.Code;
            construction.HardwareCodes ??= [];
            // Overwrites any prior entry for the kind; only kinds without a key reach this loop,
            // so nothing chosen earlier is replaced.
            construction.HardwareCodes[kind] = code;
            pinned.Add(new(kind, code));
        }
        return pinned;
    }

    /// <summary>
    /// Je unbestimmter Verstaerkung ein gepinnter Code (oder keiner).
    /// </summary>
    private static List<PinnedReinforcement> ApplyReinforcements(
        Construction construction, ProfileSystem system, ConstructionCatalog catalog)
    {
        var pinned = new List<PinnedReinforcement>();
        foreach (var profileCode in ReinforcementPins.Unpinned(construction))
        {
            // First throws when no system profile matches the code, so every code listed as open
            // must belong to the active system.
            var profile = system.Profiles.First(p => ConstructionCatalog.SameCode(p.Code, profileCode));
            var code = ReinforcementPins.Of(profile, catalog)?.Code;
            ReinforcementPins.Set(construction, profileCode, code);
            pinned.Add(new(profileCode, code));
        }
        return pinned;
    }

    /// <summary>Hardwarebedarf der Geometrie, dem noch kein Eintrag zugeordnet ist.</summary>
    private static List<HardwareKind> UnpinnedHardware(Construction construction)
        => HardwareNeeds.Of(construction)
            .Where(k => construction.HardwareCodes?.ContainsKey(k) != true).ToList();

    /// <summary>
    /// Wo die Geometrie die Hardware nicht mehr braucht, faellt der Eintrag weg; ohne Eintraege wird die
    /// Zuordnung geleert. Rueckgabe: ob etwas entfernt wurde.
    /// </summary>
    private static bool PruneHardware(Construction construction)
    {
        var codes = construction.HardwareCodes;
        if (codes == null) return false;
        var needed = HardwareNeeds.Of(construction);
        var dropped = codes.Keys.Where(k => !needed.Contains(k)).ToList();
        dropped.ForEach(k => codes.Remove(k));
        // An empty map becomes null again, so "no assignments" has only one form and the null
        // check in UnpinnedHardware covers it.
        if (codes.Count == 0) construction.HardwareCodes = null;
        return dropped.Count > 0;
    }
}
