using System;
using System.Collections.Generic;
using System.Linq;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;

namespace RalraRa.Core.Constructions;

/// <summary>Facts about the catalog's physical frame that neither the catalog nor the construction may decide alone: the frame profile declares "I run this slider", the construction declares its panels; the two must agree, in both directions.</summary>
public static class SlidingFrames
{
    public const string SlidingOnlyKey = "Validation_Construction_SlidingSystemOnly";
    public const string FrameNotSlidingKey = "Validation_Construction_FrameNotSliding";

    public static bool IsSliding(Profile frame)
    {
        ArgumentNullException.ThrowIfNull(frame);
        // A null TrackCount or one of zero both mean a fixed frame.
        return frame.TrackCount is > 0;
    }

    /// <summary>A sliding frame holds only sliding fills or none; a fixed frame holds no sliding fill.</summary>
    public static bool Allows(bool slidingFrame, FieldFill fill) =>
        slidingFrame ? fill is FieldFill.Fixed || fill.IsSliding() : !fill.IsSliding();

    public static ValidationError Mismatch(Construction construction, Profile frame)
    {
        ArgumentNullException.ThrowIfNull(construction);
        var sliding = IsSliding(frame);
        // Equality binds tighter than &&, so this first checks that the construction type and the
        // frame agree, then that every fill suits the frame.
        if (construction.Type == ConstructionType.Sliding == sliding && construction.Fields.All(f => Allows(sliding, f.Fill))) return null;
        // The message key follows the frame, not the construction: a sliding frame asks for a
        // sliding-only construction, while a fixed frame reports that it does not slide.
        return new(nameof(Construction.FrameProfileCode), sliding ? SlidingOnlyKey : FrameNotSlidingKey, frame.Code);
    }

    /// <summary>The frame that <see cref="Construction.FrameProfileCode"/> names; the system default when nothing is named.</summary>
    public static Profile FrameOf(Construction construction, ProfileSystem system)
    {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(system);
        // A frame that is named but missing, or that has a different role, yields null rather than
        // the default.
        return construction.FrameProfileCode is not { } code ? DefaultProfiles.Of(system, ProfileRole.Frame)
            : system.Profiles.FirstOrDefault(p => p.Role == ProfileRole.Frame && ConstructionCatalog.SameCode(p.Code, code));
    }

    /// <summary>Null when the frame is unknown: that is a different rule's mistake, and that rule has already been answered.</summary>
    public static bool? HasSlidingFrame(Construction construction, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(catalog);
        ProfileSystem system = catalog.FindSystem(construction.SystemCode);
        Profile frame = system is null ? null : FrameOf(construction, system);
        return frame is null ? null : IsSliding(frame);
    }

    /// <summary>Null when the frame is readable and legal for <paramref name="catalog"/> and <paramref name="construction"/> — which includes every construction whose frame is unknown.</summary>
    public static ValidationError Mismatch(Construction construction, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(catalog);
        ProfileSystem system = catalog.FindSystem(construction.SystemCode);
        Profile frame = system is null ? null : FrameOf(construction, system);
        return frame is null ? null : Mismatch(construction, frame);
    }

    /// <summary>Only a disagreement the saved construction introduces: one that <paramref name="before"/> already had is not reported again.</summary>
    public static ValidationError NewMismatch(Construction before, Construction after, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(before);
        ArgumentNullException.ThrowIfNull(after);
        // A construction already out of step before the save is not blamed again, even if the save
        // changes which mismatch it has.
        if (Mismatch(before, catalog) is not null) return null;
        return Mismatch(after, catalog);
    }

    /// <summary>Sliding hardware and end-machining rules of a system that has no active sliding frame. Null when it has one or shows no such sign.</summary>
    public static SlidingSigns RailsMissing(ProfileSystem system, IEnumerable<Hardware> hardware)
    {
        ArgumentNullException.ThrowIfNull(system);
        ArgumentNullException.ThrowIfNull(hardware);
        // Archived frames do not count, so a system whose only sliding frame is archived can still
        // be reported.
        if (system.Profiles.Any(p => p.Role == ProfileRole.Frame && !p.IsArchived && IsSliding(p))) return null;
        var signs = hardware.Where(h => h.ProfileSystemId == system.Id && !h.IsArchived && IsSlidingKind(h.Kind)).Select(h => h.Code).ToList();
        var cuts = system.Rules.Any(r => r.Kind == ProfileRuleKind.EndMachining);
        // A non-short-circuit | is used here; both operands are plain values, so the result is the
        // same as with ||.
        return signs.Count > 0 | cuts ? new(signs, cuts) : null;
    }

    public static bool IsSlidingKind(HardwareKind kind) => kind is HardwareKind.SlidingSet or HardwareKind.SlidingKeyedSet or HardwareKind.LiftSlidingSet or HardwareKind.LiftSlidingKeyedSet;

    /// <summary>Checks the construction the template would seed against the system's default frame.</summary>
    public static ValidationError TemplateMismatch(ProfileSystem system, ConstructionTemplate template)
    {
        ArgumentNullException.ThrowIfNull(system);
        // The draft is built with two null arguments, so the check is made against the system
        // default frame alone.
        Construction draft = ConstructionTemplates.Create(template, system.Code, null, null);
        Profile frame = DefaultProfiles.Of(system, ProfileRole.Frame);
        // Without a default frame there is nothing to compare, and no error is reported.
        return frame is null ? null : Mismatch(draft, frame);
    }
}

/// <summary>Sliding hardware codes and whether end-machining rules exist, found in a system that has no sliding frame.</summary>
public sealed record SlidingSigns(IReadOnlyList<string> HardwareCodes, bool HasEndMachining);
