using RalraRa.Core.Catalog;

namespace RalraRa.Core.Constructions;

/// <summary>
/// Answers "can this construction be drawn with this system?".
/// </summary>
public static class ProfileRequirements
{
    /// <summary>
    /// A vertical split line needs a Mullion profile; a horizontal one needs a Transom
    /// profile, or failing that a Mullion profile.
    /// A split line on a curtain wall must NOT use this: curtain lines are checked by
    /// <see cref="MissingForCurtainWall"/>.
    /// </summary>
    public static ProfileRole? MissingForSplit(ProfileSystem system, SplitOrientation orientation)
    {
        ArgumentNullException.ThrowIfNull(system);

        if (orientation == SplitOrientation.Vertical)
        {
            return Has(system, ProfileRole.Mullion) ? null : ProfileRole.Mullion;
        }

        // A transom falls back to the mullion profile when the system has none of its own.
        return Has(system, ProfileRole.Transom) || Has(system, ProfileRole.Mullion) ? null : ProfileRole.Transom;
    }

    /// <summary>
    /// A stulp is a sash bar behind a mullion junction — it needs a Stulp profile AND the Sash on
    /// its parent.
    /// </summary>
    public static ProfileRole? MissingForStulp(ProfileSystem system)
    {
        ArgumentNullException.ThrowIfNull(system);
        // The stulp profile is checked before the sash, so a system lacking both reports Stulp.
        if (!Has(system, ProfileRole.Stulp))
        {
            return ProfileRole.Stulp;
        }

        return Has(system, ProfileRole.Sash) ? null : ProfileRole.Sash;
    }

    /// <summary>
    /// A template needs its frame, plus anything the template itself introduces —
    /// sashed fills need the sash, a threshold the threshold profile, split lines
    /// their mullion or transom, stulps the stulp.
    /// </summary>
    public static ProfileRole? MissingForTemplate(ProfileSystem system, ConstructionTemplate template)
    {
        ArgumentNullException.ThrowIfNull(system);
        // The template is built against this system so its actual shape decides which roles are
        // needed.
        Construction made = ConstructionTemplates.Create(template, system.Code);
        if (made.Type == ConstructionType.CurtainWall)
        {
            // A curtain wall needs its own grid profiles, not the frame-construction rules.
            return MissingForCurtainWall(system);
        }

        var stulps = made.Stulps.ToList();
        // Stulp gaps are reported before the frame check, so a system lacking both a stulp and a
        // frame reports the stulp gap first.
        if (stulps.Count > 0 && MissingForStulp(system) is { } stulpGap)
        {
            return stulpGap;
        }

        if (!Has(system, ProfileRole.Frame))
        {
            return ProfileRole.Frame;
        }
        if (made.Fields.Any(f => f.Fill.HasSash()) && !Has(system, ProfileRole.Sash))
        {
            return ProfileRole.Sash;
        }
        if (made.HasThreshold && !Has(system, ProfileRole.Threshold))
        {
            return ProfileRole.Threshold;
        }

        // Stulps are excluded because MissingForStulp already covered them; null means nothing is
        // missing, otherwise this is the first failing split.
        return made.Nodes.OfType<SplitNode>().Except(stulps)
            .Select(s => MissingForSplit(system, s.Orientation))
            .FirstOrDefault(role => role is not null);
    }

    /// <summary>
    /// A curtain wall needs its mullion, cap and pressure-plate profiles; no other
    /// role substitutes for them.
    /// </summary>
    public static ProfileRole? MissingForCurtainWall(ProfileSystem system)
    {
        ArgumentNullException.ThrowIfNull(system);
        // Order decides which gap is reported: Mullion first, then Cap, then PressurePlate.
        return new[] { ProfileRole.Mullion, ProfileRole.Cap, ProfileRole.PressurePlate }
            .Where(r => !Has(system, r))
            .Select(r => (ProfileRole?)r)
            .FirstOrDefault();
    }

    /// <summary>
    /// Whether a sliding template's frame lacks a track profile: true when the
    /// template builds a sliding construction and the system's default frame
    /// profile carries no tracks.
    /// </summary>
    public static bool NeedsSlidingFrame(ProfileSystem system, ConstructionTemplate template)
    {
        ArgumentNullException.ThrowIfNull(system);
        if (ConstructionTemplates.Create(template, system.Code).Type != ConstructionType.Sliding)
        {
            return false;
        }

        int? tracks = DefaultProfiles.Of(system, ProfileRole.Frame)?.TrackCount;
        // Both a null count and a count of zero or less need a sliding frame; "is not > 0" treats
        // a missing frame as lacking tracks.
        return tracks is not > 0;
    }

    /// <summary>Every role the construction's profiles can't be resolved for on this system.</summary>
    public static IReadOnlyList<ProfileRole> MissingRoles(Construction construction, ProfileSystem system)
    {
        var errors = new List<RalraRa.Core.Common.ValidationError>();
        ConstructionProfiles.Resolve(construction, system, errors);
        // Only profile-missing errors count; Args[0] is expected to hold the ProfileRole.
        return errors.Where(e => e.MessageKey == "Validation_Construction_ProfileMissing")
            .Select(e => (ProfileRole)e.Args[0]).ToList();
    }

    /// <summary>
    /// The roles in <paramref name="after"/>'s missing-set that were NOT already missing in
    /// <paramref name="before"/> — how a system change is reported as a delta.
    /// </summary>
    public static IReadOnlyList<ProfileRole> NewlyMissingRoles(Construction before, Construction after, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(before);
        ArgumentNullException.ThrowIfNull(after);
        ArgumentNullException.ThrowIfNull(catalog);
        ProfileSystem? beforeSystem = catalog.FindSystem(before.SystemCode);
        ProfileSystem? afterSystem = catalog.FindSystem(after.SystemCode);
        // If either system cannot be found, no delta is reported.
        return beforeSystem is null || afterSystem is null
            ? []
            : MissingRoles(after, afterSystem).Except(MissingRoles(before, beforeSystem)).ToList();
    }

    /// <summary>
    /// Archived profiles do not count toward what a system offers.
    /// </summary>
    private static bool Has(ProfileSystem system, ProfileRole role)
        => system.Profiles.Any(p => p.Role == role && !p.IsArchived);
}
