using RalraRa.Core.Catalog;

namespace RalraRa.Core.Constructions;

/// <summary>
/// Which constructions depend on which profiles — the question behind the catalog's
/// usage counts, in-use guards, and referencing-list dialogs.
/// </summary>
public static class ProfileUsage
{
    /// <summary>
    /// Every profile code this construction references explicitly — its ten role
    /// overrides, each field's sash and glazing bead, each split line's own profile.
    /// Codes are trimmed and compared case-insensitively.
    /// </summary>
    public static IReadOnlySet<string> Codes(Construction construction)
    {
        ArgumentNullException.ThrowIfNull(construction);
        string?[] roles =
        {
            construction.FrameProfileCode, construction.SashProfileCode, construction.MullionProfileCode,
            construction.TransomProfileCode, construction.ThresholdProfileCode, construction.BeadProfileCode,
            construction.StulpProfileCode, construction.CapProfileCode, construction.PressurePlateProfileCode,
            construction.VentFrameProfileCode,
        };

        // Nulls are dropped, and trimming plus case-insensitive comparison make " ab " and "AB"
        // the same code.
        return roles
            .Concat(construction.Fields.Select(f => f.SashProfileCode))
            .Concat(construction.Fields.Select(f => f.BeadProfileCode))
            .Concat(construction.Nodes.OfType<SplitNode>().Select(s => s.ProfileCode))
            .OfType<string>()
            .Select(c => c.Trim())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Repoints every reference to <paramref name="oldCode"/> on <paramref name="systemCode"/>
    /// to <paramref name="newCode"/>; returns whether anything changed (a construction
    /// bound to a different system is untouched — code equality across systems is
    /// meaningless).
    /// </summary>
    public static bool RenameProfile(Construction construction, string systemCode, string oldCode, string newCode)
    {
        // Uses also checks the system match, so a construction on another system returns false
        // untouched.
        if (!Uses(construction, systemCode, oldCode))
        {
            return false;
        }

        // Only matching codes are replaced; nulls and other codes pass through unchanged.
        string? Swap(string? code) => ConstructionCatalog.SameCode(code, oldCode) ? newCode : code;
        construction.FrameProfileCode = Swap(construction.FrameProfileCode);
        construction.SashProfileCode = Swap(construction.SashProfileCode);
        construction.MullionProfileCode = Swap(construction.MullionProfileCode);
        construction.TransomProfileCode = Swap(construction.TransomProfileCode);
        construction.ThresholdProfileCode = Swap(construction.ThresholdProfileCode);
        construction.BeadProfileCode = Swap(construction.BeadProfileCode);
        construction.StulpProfileCode = Swap(construction.StulpProfileCode);
        construction.CapProfileCode = Swap(construction.CapProfileCode);
        construction.PressurePlateProfileCode = Swap(construction.PressurePlateProfileCode);
        construction.VentFrameProfileCode = Swap(construction.VentFrameProfileCode);
        // Reinforcement pins are renamed here along with the profile references, since they too
        // can point at the old code.
        ReinforcementPins.RenameProfile(construction, oldCode, newCode);
        foreach (FieldNode field in construction.Fields)
        {
            field.SashProfileCode = Swap(field.SashProfileCode);
            field.BeadProfileCode = Swap(field.BeadProfileCode);
        }

        foreach (SplitNode split in construction.Nodes.OfType<SplitNode>())
        {
            split.ProfileCode = Swap(split.ProfileCode);
        }

        return true;
    }

    /// <summary>Whether this construction references the profile, on its own system.</summary>
    public static bool Uses(Construction construction, string systemCode, string profileCode)
    {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(profileCode);
        // Both the system code and the profile code must match; profileCode is trimmed to line up
        // with the trimmed set.
        return ConstructionCatalog.SameCode(construction.SystemCode, systemCode) &&
               Codes(construction).Contains(profileCode.Trim());
    }
}
