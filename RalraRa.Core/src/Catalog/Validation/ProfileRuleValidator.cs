using RalraRa.Core.Common;

namespace RalraRa.Core.Catalog.Validation;

/// <summary>
/// Per‑kind validation of a <see cref="ProfileRule"/> against the catalog's
/// <see cref="Profile"/>s. Stateless and side‑effect free — error messages
/// are returned as <c>(fieldName, resourceKey)</c> pairs; the UI layer
/// resolves the key to a localized string at the moment of display.
///
/// <para>Kinds without an entry in the per‑kind spec table are rejected
/// with the key <c>Validation_Rule_UnknownKind</c>.</para>
/// </summary>
public static class ProfileRuleValidator
{
    /// <summary>
    /// Allowed range for the rule's numeric value in millimetres.
    /// </summary>
    public const decimal MinValueMm = 0m;
    /// <summary>
    /// Every kind shares this upper bound. The lower bound comes from KindSpec.MinValueMm, which
    /// overrides MinValueMm, so MinValueMm here is not what Validate checks.
    /// </summary>
    public const decimal MaxValueMm = 500m;

    // Frame‑side roles. VentFrame is intentionally kind‑restricted (see
    // KindSpec entries below).
    private static readonly ProfileRole[] ButtingRoles =
        [ProfileRole.Frame,
         ProfileRole.Sash,
         ProfileRole.Mullion,
         ProfileRole.Transom,
         ProfileRole.Threshold];

    // Per‑kind validation contract. Built once at first access. Any kind
    // without an entry is rejected by Validate(...) with a dedicated
    // "unknown kind" error.
    private static readonly Dictionary<ProfileRuleKind, KindSpec> Specs =
        new Dictionary<ProfileRuleKind, KindSpec>
        {
            // Mullion deduction applies at any mullion-on-frame butting
            // node — frame, sash, mullion, transom, threshold.
            [ProfileRuleKind.MullionDeduction] = new KindSpec(
                FrameRoles: ButtingRoles,
                TargetRoles: new[] { ProfileRole.Mullion },
                MinValueMm: -500m,
                SameProfileAllowed: true,
                TargetOptional: false
            ),
            [ProfileRuleKind.TransomDeduction] = new KindSpec(
                FrameRoles: ButtingRoles,
                TargetRoles: new[] { ProfileRole.Transom, ProfileRole.Mullion },
                MinValueMm: -500m,
                SameProfileAllowed: true,
                TargetOptional: false
            ),
            [ProfileRuleKind.SashOverlap] = new KindSpec(
                // Rebate participates from any frame; the target is the sash.
                FrameRoles: new[]
                {
                    ProfileRole.Frame,
                    ProfileRole.Mullion,
                    ProfileRole.Transom,
                    ProfileRole.Threshold,
                },
                TargetRoles: new[] { ProfileRole.Sash },
                MinValueMm: 0m,
                SameProfileAllowed: false,
                TargetOptional: false
            ),
            [ProfileRuleKind.GlassDeduction] = new KindSpec(
                // Glass deduction does not bind to a specific target
                // profile because it applies to the whole glass surface.
                FrameRoles: new[]
                {
                    ProfileRole.Frame,
                    ProfileRole.Sash,
                    ProfileRole.Mullion,
                    ProfileRole.Transom,
                    ProfileRole.Threshold,
                },
                TargetRoles: null,
                MinValueMm: -500m,
                SameProfileAllowed: false,
                TargetOptional: false
            ),
            [ProfileRuleKind.BeadDeduction] = new KindSpec(
                // The bead target may be omitted.
                FrameRoles: new[]
                {
                    ProfileRole.Frame,
                    ProfileRole.Sash,
                    ProfileRole.Mullion,
                    ProfileRole.Transom,
                    ProfileRole.Threshold,
                },
                TargetRoles: new[] { ProfileRole.Bead },
                MinValueMm: 0m,
                SameProfileAllowed: false,
                TargetOptional: true
            ),
            [ProfileRuleKind.ThresholdDeduction] = new KindSpec(
                FrameRoles: new[] { ProfileRole.Frame },
                TargetRoles: new[] { ProfileRole.Threshold },
                MinValueMm: -500m,
                SameProfileAllowed: false,
                TargetOptional: false
            ),

            // ---------------------------------------------------------------
            // Stulp, end machining and axis kinds.
            // - Stulp* kinds cross a Stulp profile with a Sash.
            // - EndMachining accepts any butting source and a
            //   Mullion/Transom target.
            // - AxisGlassDeduction / AxisGlassInnerDeduction take no
            //   target (inner glass spans the whole axis).
            // ---------------------------------------------------------------
            [ProfileRuleKind.StulpOverlap] = new KindSpec(
                FrameRoles: new[] { ProfileRole.Stulp },
                TargetRoles: new[] { ProfileRole.Sash },
                MinValueMm: -500m,
                SameProfileAllowed: false,
                TargetOptional: false
            ),
            [ProfileRuleKind.StulpPassiveOverlap] = new KindSpec(
                FrameRoles: new[] { ProfileRole.Stulp },
                TargetRoles: new[] { ProfileRole.Sash },
                MinValueMm: -500m,
                SameProfileAllowed: false,
                TargetOptional: false
            ),
            [ProfileRuleKind.StulpDeduction] = new KindSpec(
                FrameRoles: new[] { ProfileRole.Stulp },
                TargetRoles: new[] { ProfileRole.Sash },
                MinValueMm: -500m,
                SameProfileAllowed: false,
                TargetOptional: false
            ),
            // EndMachining applies to any frame end; the cross-reference
            // must point at a Mullion or Transom.
            [ProfileRuleKind.EndMachining] = new KindSpec(
                FrameRoles: ButtingRoles,
                TargetRoles: new[] { ProfileRole.Mullion, ProfileRole.Transom },
                MinValueMm: 0m,
                SameProfileAllowed: true,
                TargetOptional: false
            ),
            [ProfileRuleKind.AxisDeduction] = new KindSpec(
                FrameRoles: new[]
                {
                    ProfileRole.Mullion,
                    ProfileRole.Transom,
                    ProfileRole.VentFrame,
                },
                TargetRoles: new[]
                {
                    ProfileRole.Mullion,
                    ProfileRole.Transom,
                    ProfileRole.Cap,
                    ProfileRole.PressurePlate,
                    ProfileRole.VentFrame,
                    ProfileRole.Sash,
                },
                MinValueMm: -500m,
                SameProfileAllowed: true,
                TargetOptional: false
            ),
            [ProfileRuleKind.AxisGlassDeduction] = new KindSpec(
                FrameRoles: new[]
                {
                    ProfileRole.Mullion,
                    ProfileRole.Transom,
                    ProfileRole.Sash,
                },
                TargetRoles: null,
                MinValueMm: -500m,
                SameProfileAllowed: false,
                TargetOptional: false
            ),
            [ProfileRuleKind.AxisGlassInnerDeduction] = new KindSpec(
                FrameRoles: new[]
                {
                    ProfileRole.Mullion,
                    ProfileRole.Transom,
                    ProfileRole.Sash,
                },
                TargetRoles: null,
                MinValueMm: -500m,
                SameProfileAllowed: false,
                TargetOptional: false
            ),
        };

    /// <summary>
    /// Roles allowed on the <c>FrameProfileId</c> axis (the source profile
    /// the rule shrinks) for the given kind.
    /// </summary>
    public static IReadOnlyList<ProfileRole> AllowedFrameRoles(ProfileRuleKind kind)
        => Spec(kind).FrameRoles;

    /// <summary>
    /// Roles allowed on the <c>TargetProfileId</c> axis (the third profile
    /// the rule cross‑references) for the given kind. Returns an empty
    /// collection for kinds whose contract forbids a <c>TargetProfileId</c>
    /// (<see cref="ProfileRuleKind.GlassDeduction"/>,
    /// <see cref="ProfileRuleKind.AxisGlassDeduction"/> and
    /// <see cref="ProfileRuleKind.AxisGlassInnerDeduction"/>);
    /// callers should consult
    /// <see cref="RequiresTarget(ProfileRuleKind)"/> and
    /// <see cref="TargetOptional(ProfileRuleKind)"/> to know whether
    /// the field is mandatory, optional, or forbidden.
    /// </summary>
    public static IReadOnlyList<ProfileRole> AllowedTargetRoles(ProfileRuleKind kind)
        => Spec(kind).TargetRoles ?? Array.Empty<ProfileRole>();

    /// <summary>
    /// True when the kind accepts a <c>TargetProfileId</c> of one of the
    /// roles in <see cref="AllowedTargetRoles(ProfileRuleKind)"/>;
    /// false when the kind forbids it (the kind operates on its own
    /// profile only).
    /// </summary>
    public static bool RequiresTarget(ProfileRuleKind kind)
        => Spec(kind).TargetRoles is not null;

    /// <summary>
    /// True when <see cref="ProfileRule.TargetProfileId"/> may be left
    /// empty for the kind; <see cref="Validate"/> then only checks the
    /// target when one is given. <see cref="ProfileRuleKind.BeadDeduction"/>
    /// is the only such kind.
    /// </summary>
    public static bool TargetOptional(ProfileRuleKind kind)
        => Spec(kind).TargetOptional;

    /// <summary>
    /// Minimum value (in millimetres) the rule may carry for the given
    /// kind; the maximum is <see cref="MaxValueMm"/> for every kind.
    /// </summary>
    public static decimal MinValue(ProfileRuleKind kind) => Spec(kind).MinValueMm;

    /// <summary>
    /// Validate a <see cref="ProfileRule"/> against the supplied catalog
    /// state. Returns an empty list when the rule is acceptable.
    /// Every known kind runs the same checks (frame role, target,
    /// same‑profile, range, note length, duplicate); per‑kind differences
    /// are encoded in <see cref="KindSpec"/>.
    /// </summary>
    public static IReadOnlyList<ValidationError> Validate(
        ProfileRule rule,
        IReadOnlyCollection<Profile> systemProfiles,
        IEnumerable<ProfileRule> otherRules)
    {
        // These nulls are programming errors and throw. Only data problems in the rule itself come
        // back as ValidationError entries.
        ArgumentNullException.ThrowIfNull(rule);
        ArgumentNullException.ThrowIfNull(systemProfiles);
        ArgumentNullException.ThrowIfNull(otherRules);

        // Errors accumulate in the order of the numbered checks. Apart from an unknown kind, every
        // failing check adds its entry, so one rule can report several errors.
        var errors = new List<ValidationError>();

        // Kinds missing from Specs stop here with one error and none of the field checks. The
        // public helpers that go through Spec(...) throw instead of returning an error for such a
        // kind.
        if (!Specs.TryGetValue(rule.Kind, out var spec))
        {
            // Kind has no validation contract; reject it.
            errors.Add(new ValidationError(
                nameof(ProfileRule.Kind),
                "Validation_Rule_UnknownKind"));
            // This returns early on purpose. With no spec there are no roles or range to check
            // against.
            return errors;
        }

        // 1) Frame profile must exist, belong to the same system and
        //    have one of the kind's allowed frame roles.
        ValidateProfile(rule, rule.FrameProfileId, spec.FrameRoles,
            nameof(ProfileRule.FrameProfileId),
            "Validation_Rule_FrameRoleInvalid",
            systemProfiles, errors);

        // 2) Target profile contract — kind‑specific:
        //    • No target roles: rule MUST NOT carry a target id.
        //    • Target roles given: target id MUST be a profile of
        //      one of the kind's allowed target roles.
        //    • TargetOptional allows the field to be left empty.
        if (spec.TargetRoles is null)
        {
            // Kinds without target roles forbid the field outright. Any non-null id is rejected
            // here without being looked up, so its existence and role are not checked.
            if (rule.TargetProfileId is not null)
            {
                errors.Add(new ValidationError(
                    nameof(ProfileRule.TargetProfileId),
                    "Validation_Rule_TargetNotAllowed"));
            }
        }
        else if (rule.TargetProfileId is not null || !spec.TargetOptional)
        {
            // For BeadDeduction with no target, this branch is skipped entirely, so an empty
            // target yields no error. For every other kind that has target roles, a null target
            // reaches ValidateProfile and produces Validation_Required.
            ValidateProfile(rule, rule.TargetProfileId, spec.TargetRoles,
                nameof(ProfileRule.TargetProfileId),
                "Validation_Rule_TargetRoleInvalid",
                systemProfiles, errors);
        }

        // 3) Same‑profile cross‑reference is only legal for kinds that
        //    allow it.
        if (rule.FrameProfileId is not null
            && rule.FrameProfileId == rule.TargetProfileId
            && !spec.SameProfileAllowed)
        {
            // The error is reported against the target field, because the target is the side a
            // user changes to resolve it.
            errors.Add(new ValidationError(
                nameof(ProfileRule.TargetProfileId),
                "Validation_Rule_SameProfile"));
        }

        // 4) Value range.
        if (rule.ValueMm < spec.MinValueMm || rule.ValueMm > MaxValueMm)
        {
            errors.Add(new ValidationError(
                nameof(ProfileRule.ValueMm),
                "Validation_Range",
                spec.MinValueMm, MaxValueMm));
        }

        // 5) Note length cap.
        if (rule.Note is not null && rule.Note.Length > CatalogLimits.NoteMaxLength)
        {
            errors.Add(new ValidationError(
                nameof(ProfileRule.Note),
                "Validation_TooLong", CatalogLimits.NoteMaxLength));
        }

        // 6) Duplicate (system, kind, frame, target)
        if (otherRules.Any(r =>
                r.ProfileSystemId == rule.ProfileSystemId &&
                r.Kind == rule.Kind &&
                r.FrameProfileId == rule.FrameProfileId &&
                r.TargetProfileId == rule.TargetProfileId))
        {
            // The duplicate error is keyed to Kind, since no single id field alone causes it.
            errors.Add(new ValidationError(
                nameof(ProfileRule.Kind),
                "Validation_Rule_Duplicate"));
        }

        // An empty list means the rule is acceptable.
        return errors;
    }

    // -------------------------------------------------------------------
    // Single profile completeness check + lookup helper.
    // -------------------------------------------------------------------
    private static void ValidateProfile(
        ProfileRule rule,
        int? profileId,
        IReadOnlyList<ProfileRole> allowedRoles,
        string field,
        string wrongRoleKey,
        IReadOnlyCollection<Profile> systemProfiles,
        List<ValidationError> errors)
    {
        // A missing id ends the check with Validation_Required alone, rather than also reporting a
        // bad system or role for the same field.
        if (profileId is null)
        {
            errors.Add(new ValidationError(field, "Validation_Required"));
            return;
        }
        // This is a linear scan per lookup, and Validate makes at most two. If Ids repeat in the
        // collection, the first match wins.
        var profile = systemProfiles.FirstOrDefault(p => p.Id == profileId.Value);
        // A profile id that exists in the supplied collection but carries a different
        // ProfileSystemId is reported the same way as an unknown id. Both get the
        // ProfileNotInSystem key, so callers may pass profiles from several systems without
        // cross-system rules slipping through.
        if (profile is null || profile.ProfileSystemId != rule.ProfileSystemId)
        {
            errors.Add(new ValidationError(
                field,
                "Validation_Rule_ProfileNotInSystem"));
            // Role checking needs a resolved profile, so the check stops after reporting a bad
            // system.
            return;
        }
        // Roles are compared by value against the kind's allowed set. A wrong role gets a
        // role-specific key plus the actual role as a message argument, so the UI can show which
        // role was found.
        if (!Array.Exists(allowedRoles.ToArray(), r => r == profile.Role))
        {
            errors.Add(new ValidationError(
                field,
                wrongRoleKey,
                profile.Role));
        }
    }

    /// <summary>
    /// Unlike Validate, which turns an unknown kind into a validation error, the public accessors
    /// treat an unknown kind as a caller error and throw ArgumentOutOfRangeException.
    /// </summary>
    private static KindSpec Spec(ProfileRuleKind kind)
        => Specs.TryGetValue(kind, out var spec)
            ? spec
            : throw new ArgumentOutOfRangeException(nameof(kind), kind, null);

    // -------------------------------------------------------------------
    // Per‑kind spec. Immutable after construction; safe to cache globally.
    // -------------------------------------------------------------------
    private sealed record KindSpec(
        ProfileRole[] FrameRoles,
        ProfileRole[]? TargetRoles,
        decimal MinValueMm = 0m,
        bool SameProfileAllowed = false,
        bool TargetOptional = false);
}
