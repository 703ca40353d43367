using RalraRa.Core.Common;

namespace RalraRa.Core.Catalog;

/// <summary>
/// The roles a system has a default profile for, and how Setup finds it.
/// </summary>
/// <remarks>
/// Hardware and Reinforcement are deliberately not here: hardware is chosen per
/// project, and reinforcement is the one item that is often genuinely absent.
/// </remarks>
public static partial class DefaultProfiles
{
    /// <remarks>Ordered: this is the order Setup asks about them.</remarks>
    public static IReadOnlyList<ProfileRole> Roles { get; } =
    [
        ProfileRole.Frame,
        ProfileRole.Sash,
        ProfileRole.Mullion,
        ProfileRole.Transom,
        ProfileRole.Bead,
        ProfileRole.Threshold,
        ProfileRole.Stulp,
        ProfileRole.Cap,
        ProfileRole.PressurePlate,
        ProfileRole.VentFrame,
    ];

    /// <summary>
    /// Only these roles can hold a default; Assign refuses any other role, so Hardware and
    /// Reinforcement profiles never become defaults here.
    /// </summary>
    public static bool HasDefault(ProfileRole role) => Roles.Contains(role);

    /// <summary>
    /// The profile Setup uses for a slot.
    /// </summary>
    /// <remarks>
    /// Versioning means a slot can hold several rows: each edit creates a new
    /// one, and the previous one stays around. The current profile is the
    /// active one marked as the default; if nobody has marked one yet it is the
    /// alphabetically-first active row, so existing data keeps working and the
    /// UI always has something to show.
    /// </remarks>
    public static Profile? Of(this ProfileSystem system, ProfileRole role)
    {
        // The system overload only forwards its profile list, so both overloads give the same
        // answer for the same profiles.
        ArgumentNullException.ThrowIfNull(system);
        return Of(system.Profiles, role);
    }

    public static Profile? Of(IEnumerable<Profile> systemProfiles, ProfileRole role)
    {
        ArgumentNullException.ThrowIfNull(systemProfiles);

        // Materialised once because it is read twice: first for a marked default, then for the
        // code fallback.
        var candidates = systemProfiles.Where(p => p.Role == role && !p.IsArchived).ToList();
        // If two active rows are both marked default, the first in enumeration order wins; Assign
        // is what keeps that from happening.
        return candidates.FirstOrDefault(p => p.IsDefault) ?? FirstByCode(candidates);
    }

    /// <summary>
    /// The roles whose current profile has not been marked as the default —
    /// what Setup asks about.
    /// </summary>
    /// <remarks>
    /// An archived profile does not count as a candidate, and a role with no
    /// active profile at all has nothing to ask about, so it is left out.
    /// </remarks>
    public static IReadOnlyList<MissingDefault> Missing(IEnumerable<Profile> systemProfiles)
    {
        ArgumentNullException.ThrowIfNull(systemProfiles);

        // Copied once so each role's lookup walks a list rather than re-enumerating a lazy source
        // ten times.
        var profiles = systemProfiles.ToList();
        // The result follows the order of Roles, so Setup asks in that order too.
        return Roles
            .Select(role => (role, current: Of(profiles, role)))
            .Where(x => x.current is not null && !x.current.IsDefault)
            .Select(x => new MissingDefault(x.role, x.current!))
            .ToList();
    }

    /// <summary>
    /// Makes <paramref name="profile"/> the default of its slot, demoting the
    /// one that held it.
    /// </summary>
    /// <remarks>
    /// The slot is the pair (system, role) — every version of "the frame
    /// profile" lives in the same slot, whatever its code says. At most one
    /// profile per slot is ever the default: this is what keeps Setup's answer
    /// unambiguous when a new version is added without anyone clearing the old
    /// flag.
    ///
    /// Works on whatever collection it is given, tracked or not: each test needs
    /// its own in-memory set, and Setup saves the lot afterwards.
    /// </remarks>
    public static void Assign(IEnumerable<Profile> all, Profile profile)
    {
        ArgumentNullException.ThrowIfNull(all);
        ArgumentNullException.ThrowIfNull(profile);

        // An archived profile or a role without a default slot is rejected before any flag is
        // touched, so a failed call changes nothing.
        if (profile.IsArchived || !HasDefault(profile.Role))
        {
            throw new InvalidOperationException(
                $"Profile '{profile.Code}' cannot be a default.");
        }

        // The profile itself is skipped so that assigning an existing default is a no-op rather
        // than a clear-then-set.
        foreach (var other in all.Where(p =>
                     !ReferenceEquals(p, profile) && SameSlot(p, profile) && p.IsDefault))
        {
            other.IsDefault = false;
        }
        // Set last: if the collection throws while being enumerated, no new default has been set
        // yet.
        profile.IsDefault = true;
    }

    /// <summary>
    /// Compared by id, so unsaved profiles of different systems (both with id 0) count as the same
    /// slot.
    /// </summary>
    private static bool SameSlot(Profile a, Profile b) =>
        a.ProfileSystemId == b.ProfileSystemId && a.Role == b.Role;

    // Deliberately not IsDefault-aware: this is the fallback for slots with no
    // designated default, and failing over to it must be predictable.
    private static Profile? FirstByCode(IEnumerable<Profile> profiles) =>
        profiles.OrderBy(p => p.Code, StringComparer.OrdinalIgnoreCase).FirstOrDefault();
}
