using RalraRa.Core.Catalog;

namespace RalraRa.Core.Constructions;

/// <summary>
/// Pins a construction to one standard profile per role (a construction's
/// connection to a system is exactly these codes), and detects which roles stay
/// free when the system renumbers.
/// </summary>
public static class ProfilePinning
{
    /// <summary>
    /// Pins every free profile role the construction actually uses to the
    /// system's default, returning whether any role was pinned.
    /// </summary>
    public static bool Pin(Construction construction, ConstructionCatalog catalog)
        => Apply(construction, catalog).Count > 0;

    /// <summary>
    /// Like <see cref="Pin"/>, but appends every (role, code) it writes to a
    /// caller-owned list. Used by the reconcile loop.
    /// </summary>
    internal static void Pin(Construction construction, ConstructionCatalog catalog, List<PinnedItem> written)
        => written.AddRange(Apply(construction, catalog));

    /// <summary>
    /// Computes the pins without mutating the construction — the same bundle
    /// <see cref="Pin"/> would write, on a clone.
    /// </summary>
    public static IReadOnlyList<PinnedProfile> Propose(Construction construction, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(construction);
        // Works on a deep clone so the caller's construction is never mutated; the returned list
        // matches what Pin would write to the original.
        return Apply(construction.DeepClone(), catalog);
    }

    private static List<PinnedProfile> Apply(Construction construction, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(catalog);

        // An unknown system code yields no pins rather than an error, so Pin then reports false.
        ProfileSystem? system = catalog.FindSystem(construction.SystemCode);
        if (system is null)
        {
            return [];
        }

        // An empty error list is passed because only the resolved bundle matters here; resolution
        // errors are discarded.
        ConstructionProfiles? bundle = ConstructionProfiles.Resolve(construction, system, []);
        if (bundle is null)
        {
            return [];
        }

        var pinned = new List<PinnedProfile>();
        foreach (ProfileRole role in Unpinned(construction))
        {
            string? code = Profile(bundle, role)?.Code;
            // A role with no default is left free, except Bead: a missing bead default is recorded
            // as NoBead so the role stops showing as unpinned.
            if (code is null && role != ProfileRole.Bead)
            {
                continue;
            }

            switch (role)
            {
                case ProfileRole.Frame: construction.FrameProfileCode = code!; break;
                case ProfileRole.Sash: construction.SashProfileCode = code!; break;
                case ProfileRole.Mullion: construction.MullionProfileCode = code!; break;
                case ProfileRole.Transom: construction.TransomProfileCode = code!; break;
                case ProfileRole.Threshold: construction.ThresholdProfileCode = code!; break;
                case ProfileRole.Stulp: construction.StulpProfileCode = code!; break;
                case ProfileRole.Cap: construction.CapProfileCode = code!; break;
                case ProfileRole.PressurePlate: construction.PressurePlateProfileCode = code!; break;
                case ProfileRole.VentFrame: construction.VentFrameProfileCode = code!; break;
                case ProfileRole.Bead:
                    // NoBead = true is how an absent bead gets pinned; Unpinned skips Bead once
                    // NoBead is set, so a second pass writes nothing.
                    if (code is null) construction.NoBead = true;
                    else construction.BeadProfileCode = code;
                    break;
                default:
                    // Every role UsedRoles can yield has a case above, so this fires only if a new
                    // role is added there without a matching case here.
                    throw new InvalidOperationException($"Role {role} cannot be pinned.");
            }

            // For Bead the code can be null here, so a PinnedProfile with a null code means NoBead
            // was set.
            pinned.Add(new PinnedProfile(role, code));
        }

        return pinned;
    }

    /// <summary>
    /// The roles the construction uses that are still free — the ones a renumber
    /// of the system can silently change.
    /// </summary>
    public static IReadOnlyList<ProfileRole> Unpinned(Construction construction)
    {
        ArgumentNullException.ThrowIfNull(construction);
        // A role counts as pinned once its construction-level code is set; Bead also counts as
        // pinned when NoBead is true.
        return UsedRoles(construction).Where(r => Code(construction, r) is null &&
            (r != ProfileRole.Bead || !construction.NoBead)).ToList();
    }

    private static IEnumerable<ProfileRole> UsedRoles(Construction construction)
    {
        // Stulps are split nodes too, so they are removed before the remaining splits are counted
        // as mullions or transoms.
        var stulps = construction.Stulps.ToList();
        // Splits that carry their own profile code do not depend on the construction-wide role, so
        // they are left out.
        var dividers = construction.Nodes.OfType<SplitNode>()
            .Except(stulps).Where(s => s.ProfileCode is null).ToList();
        // A curtain wall always uses mullion, transom, cap and pressure plate, and never a frame
        // or bead; a vent frame is used only when some field has a sash.
        bool curtain = construction.Type == ConstructionType.CurtainWall;

        return new (ProfileRole Role, bool Used)[]
        {
            (ProfileRole.Frame, !curtain),
            (ProfileRole.Sash, construction.Fields.Any(f => f.Fill.HasSash() && f.SashProfileCode is null)),
            (ProfileRole.Mullion, curtain || dividers.Any(s => s.Orientation == SplitOrientation.Vertical)),
            (ProfileRole.Transom, curtain || dividers.Any(s => s.Orientation == SplitOrientation.Horizontal)),
            (ProfileRole.Threshold, construction.HasThreshold),
            (ProfileRole.Stulp, stulps.Count > 0),
            (ProfileRole.Bead, !curtain),
            (ProfileRole.Cap, curtain),
            (ProfileRole.PressurePlate, curtain),
            (ProfileRole.VentFrame, curtain && construction.Fields.Any(f => f.Fill.HasSash())),
        }.Where(r => r.Used).Select(r => r.Role);
    }

    /// <summary>
    /// Any role without its own case, Bead included, falls through to BeadProfileCode; it must stay
    /// in step with Profile below and with the switch in Apply.
    /// </summary>
    private static string? Code(Construction c, ProfileRole role) => role switch
    {
        ProfileRole.Frame => c.FrameProfileCode,
        ProfileRole.Sash => c.SashProfileCode,
        ProfileRole.Mullion => c.MullionProfileCode,
        ProfileRole.Transom => c.TransomProfileCode,
        ProfileRole.Threshold => c.ThresholdProfileCode,
        ProfileRole.Stulp => c.StulpProfileCode,
        ProfileRole.Cap => c.CapProfileCode,
        ProfileRole.PressurePlate => c.PressurePlateProfileCode,
        ProfileRole.VentFrame => c.VentFrameProfileCode,
        _ => c.BeadProfileCode,
    };

    private static Profile? Profile(ConstructionProfiles p, ProfileRole role) => role switch
    {
        ProfileRole.Frame => p.Frame,
        ProfileRole.Sash => p.Sash,
        ProfileRole.Mullion => p.Mullion,
        ProfileRole.Transom => p.Transom,
        ProfileRole.Threshold => p.Threshold,
        ProfileRole.Stulp => p.Stulp,
        ProfileRole.Cap => p.Cap,
        ProfileRole.PressurePlate => p.PressurePlate,
        ProfileRole.VentFrame => p.VentFrame,
        _ => p.Bead,
    };
}
