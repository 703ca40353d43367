using RalraRa.Core.Common;
using RalraRa.Core.Defaults;

namespace RalraRa.Core.Catalog;

/// <summary>
/// The draft rules for a new catalog stulp: an overlap derived from the
/// stulp's face width, no deduction. These are opening values for the user
/// to replace with the real ones of the profiles.
/// </summary>
public static class StulpDefaults
{
    /// <summary>
    /// Overlap = (stulp face width − 12 mm) / 2.
    /// </summary>
    public static decimal OverlapMm(Profile stulp)
    {
        ArgumentNullException.ThrowIfNull(stulp);
        // A 64 mm stulp gives (64 − 12) / 2 = 26 mm; a stulp narrower than 12 mm gives a negative
        // overlap.
        return (stulp.FaceWidthMm - DomainDefaults.StulpSashGapMm) / 2m;
    }

    /// <summary>
    /// Default <see cref="ProfileRuleKind.StulpOverlap"/> and
    /// <see cref="ProfileRuleKind.StulpDeduction"/> rows for every active
    /// (stulp, sash) pair that does not already have a row of that kind.
    /// </summary>
    /// <remarks>
    /// Only saved profiles can already have a row; a pair with an unsaved
    /// profile always gets the defaults. Every proposed row is unverified.
    /// </remarks>
    public static IReadOnlyList<ProfileRule> MissingRules(
        IReadOnlyCollection<Profile> profiles,
        IReadOnlyCollection<ProfileRule> rules)
    {
        ArgumentNullException.ThrowIfNull(profiles);
        ArgumentNullException.ThrowIfNull(rules);

        var result = new List<ProfileRule>();
        void Add(ProfileRuleKind kind, decimal value, Profile stulp, Profile sash)
        {
            // Id 0 means unsaved, and no stored rule can refer to it, so the existing-rule check
            // is skipped.
            if (stulp.Id is not 0 && sash.Id is not 0
                && rules.Any(r => r.Kind == kind
                    && r.FrameProfileId == stulp.Id
                    && r.TargetProfileId == sash.Id))
            {
                return;
            }
            // The navigation properties are set rather than the ids, so the pair stays linked even
            // while unsaved.
            result.Add(new ProfileRule
            {
                ProfileSystemId = stulp.ProfileSystemId,
                Kind = kind,
                FrameProfile = stulp,
                TargetProfile = sash,
                ValueMm = value,
                IsVerified = false,
            });
        }

        // Every stulp is paired with every sash, so 2 stulps and 3 sashes can give up to 12 rows.
        foreach (var stulp in profiles.Where(p => p.Role == ProfileRole.Stulp && !p.IsArchived))
        {
            foreach (var sash in profiles.Where(p => p.Role == ProfileRole.Sash && !p.IsArchived))
            {
                Add(ProfileRuleKind.StulpOverlap, OverlapMm(stulp), stulp, sash);
                // Each kind is checked separately, so a pair with only an overlap row still gets a
                // deduction row.
                Add(ProfileRuleKind.StulpDeduction, DomainDefaults.StulpDeductionMm, stulp, sash);
            }
        }
        return result;
    }
}
