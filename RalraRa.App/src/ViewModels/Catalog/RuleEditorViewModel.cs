/*
 * Backs the dialog that adds or edits a profile rule of a system. The selected kind decides which
 * profiles the frame and target lists offer, whether a target is required and which hint is shown.
 * Changing the kind rebuilds those lists and keeps each selected profile only while it is still
 * offered. Validate checks the value text first, then runs the core validator on a rule built by
 * ToRule(0). It maps each violation's field name to a dialog field, and names it does not know
 * fall on the form as a whole.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Catalog;
using RalraRa.Core.Catalog.Validation;
using RalraRa.Core.Common;

namespace RalraRa.App.ViewModels.Catalog;


/// <summary>Редактор правила профиля системы: вид правила, профиль рамы,
/// целевой профиль, значение и примечание.</summary>
public sealed partial class RuleEditorViewModel : EditorViewModel
{
    /// <summary>
    /// These are the field names the validator reports, used as keys in BackendFields.
    /// </summary>
    private const string KeyRuleKind = nameof(ProfileRule.Kind);
    private const string KeyFrameProfile = nameof(ProfileRule.FrameProfileId);
    private const string KeyTargetProfile = nameof(ProfileRule.TargetProfileId);

    /// <summary>The dialog fields an error can land on; Common is the form as a whole.</summary>
    private static class Fld
    {
        public const string Common = "";
        public const string FrameProfileId = nameof(SelectedFrame);
        public const string TargetProfileId = nameof(SelectedTarget);
        public const string ValueMm = nameof(RuleEditorViewModel.ValueMm);
        public const string Note = nameof(RuleEditorViewModel.Note);
    }

    /// <summary>
    /// The value and note names are the same on both sides, and a kind error maps to the form as a
    /// whole.
    /// </summary>
    private static readonly Dictionary<string, string> BackendFields = new()
    {
        [KeyRuleKind] = Fld.Common,
        [KeyFrameProfile] = Fld.FrameProfileId,
        [KeyTargetProfile] = Fld.TargetProfileId,
        [Fld.ValueMm] = Fld.ValueMm,
        [Fld.Note] = Fld.Note,
    };

    private readonly int _systemId;
    private readonly IReadOnlyList<Profile> _profiles;
    private readonly IReadOnlyList<ProfileRule> _systemRules;
    private readonly IReadOnlyList<Option<ProfileRuleKind>> _kinds;

    public RuleEditorViewModel(
        Loc loc,
        int systemId,
        IReadOnlyList<Profile> profiles,
        IReadOnlyList<ProfileRule> systemRules,
        RuleRow? row)
        : base(loc, row is null)
    {
        _systemId = systemId;
        _profiles = profiles;
        _systemRules = systemRules;
        // These localized options are built once, and SelectedKind is always taken from them.
        _kinds = loc.EnumOptions<ProfileRuleKind>();

        // Kind is set first because the frame and target lists below read it. A new rule starts as
        // the first kind.
        SelectedKind = _kinds.First(o => o.Value == (row?.Kind ?? _kinds[0].Value));
        SelectedFrame = FrameOptions.FirstOrDefault(o => o.Value == row?.FrameProfileId);
        // For a new rule, an optional target matches the leading empty entry. An id no longer
        // offered for the kind leaves the selection null.
        SelectedTarget = TargetOptions.FirstOrDefault(o => o.Value == row?.TargetProfileId);
        // A new rule starts with empty value text, which Validate reports as missing.
        ValueMm = row is null ? string.Empty : DecimalParser.Format(row.ValueMm);
        Note = row?.Note ?? string.Empty;
        IsVerified = row?.IsVerified ?? false;
        EndInitialization();
    }

    public IReadOnlyList<Option<ProfileRuleKind>> Kinds => _kinds;

    /// <summary>Роли основного списка, допустимые для выбранного вида правила.</summary>
    public IReadOnlyList<Option<int?>> FrameOptions =>
        Refs(ProfileRuleValidator.AllowedFrameRoles(SelectedKind!.Value));

    /// <summary>Целевые профили для выбранного вида правила; если цель необязательна,
    /// первым идёт пустой вариант.</summary>
    public IReadOnlyList<Option<int?>> TargetOptions =>
        ProfileRuleValidator.TargetOptional(SelectedKind!.Value)
            ? [new(null, Loc[Keys.WholeOpening]), .. Refs(ProfileRuleValidator.AllowedTargetRoles(SelectedKind.Value))]
            : Refs(ProfileRuleValidator.AllowedTargetRoles(SelectedKind.Value));

    public bool RequiresTarget => ProfileRuleValidator.RequiresTarget(SelectedKind!.Value);

    /// <summary>
    /// The hint key is the prefix followed by the kind's value.
    /// </summary>
    public string KindHint => Loc[$"{Keys.KindHintPrefix}{SelectedKind!.Value}"];

    /// <summary>
    /// Raising changes for the four derived properties makes bound lists and the hint refresh when
    /// the kind changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FrameOptions), nameof(TargetOptions), nameof(RequiresTarget), nameof(KindHint))]
    private Option<ProfileRuleKind>? _selectedKind;

    [ObservableProperty] private Option<int?>? _selectedFrame;
    [ObservableProperty] private Option<int?>? _selectedTarget;
    [ObservableProperty] private string _valueMm = string.Empty;
    [ObservableProperty] private string _note = string.Empty;
    [ObservableProperty] private bool _isVerified;

    protected override string AddTitleKey => Keys.RuleAddTitle;
    protected override string EditTitleKey => Keys.RuleEditTitle;

    /// <summary>
    /// The target is stored as null whenever the kind does not require one, even if a target was
    /// selected. A blank note becomes null, and any other note is trimmed.
    /// </summary>
    public ProfileRule ToRule(int id) => new()
    {
        Id = id,
        ProfileSystemId = _systemId,
        Kind = SelectedKind!.Value,
        FrameProfileId = SelectedFrame?.Value,
        TargetProfileId = RequiresTarget ? SelectedTarget?.Value : null,
        ValueMm = ReinforcementEditorViewModel.ParseOrZero(ValueMm),
        Note = string.IsNullOrWhiteSpace(Note) ? null : Note.Trim(),
        IsVerified = IsVerified,
    };

    protected override void Validate(ErrorCollector errors)
    {
        // The value text is parsed here only to report the error; the parsed number is discarded.
        var valueParsed = DecimalParser.TryParse(ValueMm, out _);
        if (!valueParsed)
        {
            errors.Add(Fld.ValueMm, string.IsNullOrWhiteSpace(ValueMm) ? Keys.ErrValueMissing : Keys.ErrValueInvalid);
        }

        // The candidate rule gets id 0 and is checked against the system's profiles and its
        // existing rules.
        foreach (var violation in ProfileRuleValidator.Validate(ToRule(0), _profiles, _systemRules))
        {
            var field = BackendFields.GetValueOrDefault(violation.Field, Fld.Common);
            // Skipping these keeps a second error off a value that already failed to parse.
            if (field == Fld.ValueMm && !valueParsed)
            {
                continue; // значение уже отмечено собственной ошибкой разбора
            }

            errors.Add(field, violation);
        }
    }

    private List<Option<int?>> Refs(IReadOnlyList<ProfileRole> roles) =>
        [.. _profiles.Where(p => roles.Contains(p.Role)).Select(p => new Option<int?>(p.Id, $"{p.Code} · {p.Name}"))];

    /// <summary>При смене вида правила сохраняет выбранные профили, если они
    /// остаются среди допустимых вариантов.</summary>
    partial void OnSelectedKindChanged(Option<ProfileRuleKind>? value)
    {
        // FirstOrDefault yields null when the earlier choice is missing from the new list. In the
        // constructor, setting the kind runs this before the frame and target are set from the
        // row.
        SelectedFrame = FrameOptions.FirstOrDefault(o => o.Value == SelectedFrame?.Value);
        SelectedTarget = TargetOptions.FirstOrDefault(o => o.Value == SelectedTarget?.Value);
    }
}
