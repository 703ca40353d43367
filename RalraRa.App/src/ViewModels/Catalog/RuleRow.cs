/*
 * Copies a ProfileRule's values into an immutable row and precomputes the localized texts a list
 * shows: state, kind, frame profile and target profile. ToRule builds a fresh rule for a given
 * system id, while ApplyTo writes the row's values back onto an existing rule, leaving its Id and
 * system id unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using RalraRa.App.Localization;
using RalraRa.Core.Catalog;
using RalraRa.Core.Catalog.Validation;

namespace RalraRa.App.ViewModels.Catalog;

/// <summary>Display snapshot of a <see cref="ProfileRule"/>.</summary>
public sealed class RuleRow
{
    public RuleRow(Loc loc, ProfileRule rule, IReadOnlyCollection<Profile> profiles)
    {
        Id = rule.Id;
        Kind = rule.Kind;
        FrameProfileId = rule.FrameProfileId;
        TargetProfileId = rule.TargetProfileId;
        ValueMm = rule.ValueMm;
        Note = rule.Note;
        IsVerified = rule.IsVerified;
        // Verified rules show an empty state text, so only unverified rules get the localized
        // marker.
        StateText = rule.IsVerified ? string.Empty : loc["Rule_Unverified"];
        KindText = loc.EnumText(rule.Kind);
        FrameText = Name(profiles, rule.FrameProfileId);
        // A missing target reads as the whole opening only for kinds whose target the validator
        // marks optional; for any other kind, Name returns an empty string.
        TargetText = !rule.TargetProfileId.HasValue && ProfileRuleValidator.TargetOptional(rule.Kind)
            ? loc["Rule_WholeOpening"]
            : Name(profiles, rule.TargetProfileId);
    }

    public int Id { get; }
    public ProfileRuleKind Kind { get; }
    public int? FrameProfileId { get; }
    public int? TargetProfileId { get; }
    public decimal ValueMm { get; }
    public string? Note { get; }
    public bool IsVerified { get; }
    public string StateText { get; }
    public string KindText { get; }
    public string FrameText { get; }
    public string TargetText { get; }

    public ProfileRule ToRule(int systemId) => new()
    {
        Id = Id, ProfileSystemId = systemId, Kind = Kind, FrameProfileId = FrameProfileId,
        TargetProfileId = TargetProfileId, ValueMm = ValueMm, Note = Note, IsVerified = IsVerified
    };

    public void ApplyTo(ProfileRule rule)
    {
        // Id and ProfileSystemId are not assigned here, so the target rule keeps its own identity.
        rule.Kind = Kind; rule.FrameProfileId = FrameProfileId; rule.TargetProfileId = TargetProfileId;
        rule.ValueMm = ValueMm; rule.Note = Note; rule.IsVerified = IsVerified;
    }

    internal static string Name(IEnumerable<Profile> profiles, int? id)
    {
        // If several profiles share the id, the first one wins; a null id or one not found gives
        // an empty string rather than an error.
        var profile = profiles.FirstOrDefault(p => p.Id == id);
        return profile is null ? string.Empty : profile.Code + " — " + profile.Name;
    }
}
