/*
 * Backs a form that edits one profile system: a system's fields are held as text or selected
 * options, and its profile rules and glazing rows are held as row collections. The constructor
 * loads a stored or fresh system into these fields and rows. The rule and glazing commands open
 * child editors through the dialog service and write the accepted result back into the matching
 * collection. Validate checks ranges, uniqueness and cross-field limits. ApplyTo then parses the
 * text back into a ProfileSystem. Glazing rows are kept sorted by their start size so that gap
 * reporting and insertion work on ordered data.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Catalog;
using RalraRa.Core.Catalog.Validation;
using RalraRa.Core.Common;
using RalraRa.Core.Cutting;

namespace RalraRa.App.ViewModels.Catalog;

/// <summary>Редактор системы профилей: поля системы плюс коллекции правил.</summary>
public sealed partial class SystemEditorViewModel : EditorViewModel
{
    private readonly IDialogService _dialogs;
    /// <summary>
    /// Codes that a new Code value must not match; Validate checks the entered code against this
    /// set.
    /// </summary>
    private readonly IReadOnlySet<string> _codes;
    /// <summary>
    /// Profiles of this system; they are passed to every rule row, glazing row and child editor.
    /// </summary>
    private readonly IReadOnlyList<Profile> _profiles;
    /// <summary>
    /// Id of the loaded system, or of a fresh ProfileSystem for a new one; it is stamped onto rules
    /// built from the rows.
    /// </summary>
    private readonly int _systemId;
    private readonly IReadOnlyList<Hardware> _hardware;

    /// <summary>
    /// Opens <paramref name="existing"/> (a new system when null) with its profiles, rules and
    /// glazing rows; <paramref name="codes"/> are the codes of the other systems.
    /// </summary>
    public SystemEditorViewModel(Loc loc, IDialogService dialogs, ProfileSystem? existing,
        IReadOnlyList<Profile> profiles, IReadOnlyList<ProfileRule> rules, IReadOnlySet<string> codes,
        IReadOnlyList<GlazingRule> glazingRules, IReadOnlyList<Hardware> hardware)
        : base(loc, existing is null)
    {
        _dialogs = dialogs;
        _codes = codes;
        _profiles = profiles;
        _hardware = hardware;
        // A fresh ProfileSystem supplies the starting values when no system is given, so the
        // assignments below never need null checks.
        var s = existing ?? new ProfileSystem();
        _systemId = s.Id;
        Materials = loc.EnumOptions<Material>();
        SystemKinds = loc.EnumOptions<SystemKind>();
        MullionJoints = loc.EnumOptions<MullionJoint>();
        CutJoints = loc.EnumOptions<CutJoint>();
        GlassRoundings = loc.EnumOptions<GlassRounding>();
        StockBarLengthChoices = [StockLengths.Default];
        // Rules keep the order they arrive in, while glazing rows are sorted below.
        foreach (var rule in rules)
            Rules.Add(new RuleRow(loc, rule, profiles));
        // Glazing rows are sorted by start, then end, so the list starts ordered.
        // OpenGlazingRowEditor relies on this order when it picks an insertion index by FromMm.
        foreach (var rule in glazingRules.OrderBy(r => r.FromMm).ThenBy(r => r.ToMm))
            GlazingRows.Add(new GlazingRow(loc, rule, profiles, hardware));

        // Every numeric value is shown as text through DecimalParser.Format, so the fields hold
        // strings until ApplyTo parses them back.
        Code = s.Code;
        Name = s.Name;
        // The material is set before the weld allowance: choosing it proposes that material's
        // default, which the stored value then replaces.
        SelectedMaterial = Materials.First(o => o.Value == s.Material);
        SelectedSystemKind = SystemKinds.First(o => o.Value == s.Kind);
        Manufacturer = s.Manufacturer ?? string.Empty;
        IsActive = s.IsActive;
        WeldAllowancePerEndMm = DecimalParser.Format(s.WeldAllowancePerEndMm);
        SawKerfMm = DecimalParser.Format(s.SawKerfMm);
        StockBarLengthsText = s.StockBarLengths;
        BarEndTrimMm = DecimalParser.Format(s.BarEndTrimMm);
        MinReusableOffcutMm = DecimalParser.Format(s.MinReusableOffcutMm);
        MinFieldSizeMm = DecimalParser.Format(s.MinFieldSizeMm);
        MinSashWidthMm = DecimalParser.Format(s.MinSashWidthMm);
        MinSashHeightMm = DecimalParser.Format(s.MinSashHeightMm);
        MaxSashWidthMm = DecimalParser.Format(s.MaxSashWidthMm);
        MaxSashHeightMm = DecimalParser.Format(s.MaxSashHeightMm);
        MaxDoorLeafWidthMm = DecimalParser.Format(s.MaxDoorLeafWidthMm);
        MaxDoorLeafHeightMm = DecimalParser.Format(s.MaxDoorLeafHeightMm);
        MaxSlidingSashWidthMm = DecimalParser.Format(s.MaxSlidingSashWidthMm);
        MaxSlidingSashHeightMm = DecimalParser.Format(s.MaxSlidingSashHeightMm);
        MinShapedSashSideMm = DecimalParser.Format(s.MinShapedSashSideMm);
        MaxShapedSashSlopeDeg = DecimalParser.Format(s.MaxShapedSashSlopeDeg);
        ShapedSashLimitsVerified = s.ShapedSashLimitsVerified;
        SelectedMullionJoint = MullionJoints.First(o => o.Value == s.MullionJoint);
        SelectedThresholdJoint = CutJoints.First(o => o.Value == s.ThresholdJoint);
        SelectedBeadJoint = CutJoints.First(o => o.Value == s.BeadJoint);
        SelectedGlassRounding = GlassRoundings.First(o => o.Value == s.GlassRounding);
        ShapedGlassVerified = s.ShapedGlassVerified;
        // Hinge count is an integer, so it is written with invariant culture rather than through
        // the decimal formatter.
        DoorHingeCount = s.DoorHingeCount.ToString(CultureInfo.InvariantCulture);
        SashHandleHeightPercent = DecimalParser.Format(s.SashHandleHeightPercent);
        DoorHandleHeightMm = DecimalParser.Format(s.DoorHandleHeightMm);
        // The glazing rows change apart from the fields, so the gap note follows the collection.
        GlazingRows.CollectionChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(GlazingGapsText));
            OnPropertyChanged(nameof(HasGlazingGaps));
        };
        // Called last, after every field and both collections hold their loaded values.
        EndInitialization();
    }

    /// <summary>
    /// Rows are sorted by FromMm. Removing or inserting a row raises CollectionChanged, which
    /// refreshes the gap note.
    /// </summary>
    public ObservableCollection<GlazingRow> GlazingRows { get; } = new();
    /// <summary>
    /// Glazing rows can be edited only for a system that already exists, not for a new one.
    /// </summary>
    public bool CanEditGlazing => !IsNew;
    /// <summary>
    /// Recomputed on each read: the rows are turned into rules and the validator reports uncovered
    /// sizes. A null or empty result gives an empty string; otherwise the sizes are joined with
    /// commas into the localized message.
    /// </summary>
    public string GlazingGapsText
    {
        get
        {
            var gaps = GlazingRuleValidator.Gaps(GlazingRows.Select(a => a.ToRule(_systemId)));
            return gaps is null or { Count: 0 }
                ? string.Empty
                : Loc.Format(Keys.GlazingRuleGaps, string.Join(", ", gaps.Select(DecimalParser.Format)));
        }
    }
    /// <summary>
    /// True exactly when the gap message is non-empty, so it always agrees with GlazingGapsText.
    /// </summary>
    public bool HasGlazingGaps => GlazingGapsText.Length > 0;

    /// <summary>
    /// Changing the selection re-evaluates whether Edit and Remove can run.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(EditGlazingRowCommand))]
    [NotifyCanExecuteChangedFor(nameof(RemoveGlazingRowCommand))]
    private GlazingRow? _selectedGlazingRow;

    [RelayCommand(CanExecute = nameof(CanEditGlazing))]
    private void AddGlazingRow() => OpenGlazingRowEditor(null);

    [RelayCommand(CanExecute = nameof(HasSelectedGlazingRow))]
    private void EditGlazingRow()
    {
        // Rechecked here because a command may still be invoked with no row selected.
        if (SelectedGlazingRow is not null)
            OpenGlazingRowEditor(SelectedGlazingRow);
    }

    [RelayCommand(CanExecute = nameof(HasSelectedGlazingRow))]
    private void RemoveGlazingRow()
    {
        // The row is removed only after the user confirms a prompt that shows the row's range.
        if (SelectedGlazingRow is not null && _dialogs.Confirm(Loc.Format(Keys.CatalogRuleRemove, SelectedGlazingRow.RangeText)))
            GlazingRows.Remove(SelectedGlazingRow);
    }

    /// <summary>
    /// Both the edit state of the system and a selection are required.
    /// </summary>
    private bool HasSelectedGlazingRow() => CanEditGlazing && SelectedGlazingRow is not null;

    /// <summary>
    /// Opens the glazing editor for a new row (null) or for an existing one. If the editor is
    /// accepted, the result is put into the sorted list. Cancelling changes nothing.
    /// </summary>
    private void OpenGlazingRowEditor(GlazingRow? row)
    {
        // The editor gets a temporary system built from the current, possibly unsaved, system kind
        // and the profile list, not the stored system.
        var probe = new ProfileSystem { Id = _systemId, Kind = SelectedSystemKind!.Value, Profiles = _profiles.ToList() };
        // All other rows are passed as rules; the row being edited is left out by reference so it
        // is not compared with itself.
        var existing = GlazingRows.Where(a => !ReferenceEquals(a, row)).Select(a => a.ToRule(_systemId)).ToList();
        var editor = new GlazingRowEditorViewModel(Loc, probe, _hardware, existing, row);
        GlazingRow? result = null;
        // The save handler only captures the result and reports success. The collection itself is
        // changed after the dialog closes.
        editor.SetSaveHandler(() => { result = new GlazingRow(Loc, editor.ToRule(), _profiles, _hardware); return Task.FromResult(true); });
        if (!_dialogs.ShowEditor(editor) || result is null) return;
        // An edited row is removed before reinsertion, so its new range can move it to another
        // position.
        if (row is not null) GlazingRows.Remove(row);
        // Counts the leading rows that start below the new row. For example, with rows starting at
        // 0, 500 and 1000, a row starting at 700 gets index 2 and lands between 500 and 1000. With
        // an equal start, the new row goes before the existing one.
        var index = GlazingRows.TakeWhile(a => a.FromMm < result.FromMm).Count();
        GlazingRows.Insert(index, result);
        SelectedGlazingRow = result;
    }

    /// <summary>Материалы профильной системы.</summary>
    public IReadOnlyList<Option<Material>> Materials { get; }

    /// <summary>Виды профильной системы.</summary>
    public IReadOnlyList<Option<SystemKind>> SystemKinds { get; }

    /// <summary>Способы соединения импостов.</summary>
    public IReadOnlyList<Option<MullionJoint>> MullionJoints { get; }

    /// <summary>Способы соединения порожков и штапиков.</summary>
    public IReadOnlyList<Option<CutJoint>> CutJoints { get; }

    /// <summary>Формы сопряжения стеклопакета, которые оператор может выбрать в системе.</summary>
    public IReadOnlyList<Option<GlassRounding>> GlassRoundings { get; }

    /// <summary>
    /// Selected option properties are read with ! in ApplyTo and Validate, so each must hold a
    /// value; the constructor sets each from the stored system.
    /// </summary>
    [ObservableProperty] private Option<GlassRounding>? _selectedGlassRounding;

    [ObservableProperty] private bool _shapedGlassVerified;
    [ObservableProperty] private Option<MullionJoint>? _selectedMullionJoint;
    [ObservableProperty] private Option<CutJoint>? _selectedThresholdJoint;
    [ObservableProperty] private Option<CutJoint>? _selectedBeadJoint;

    /// <summary>Число петель изделия с дверной фурнитурой: целое от 0 до 10.</summary>
    [ObservableProperty] private string _doorHingeCount = null!;
    /// <summary>
    /// Kept as text; ApplyTo parses it as a decimal.
    /// </summary>
    [ObservableProperty] private string _sashHandleHeightPercent = null!;
    [ObservableProperty] private string _doorHandleHeightMm = null!;

    /// <summary>Варианты стандартных длин сырья.</summary>
    public IReadOnlyList<string> StockBarLengthChoices { get; }

    /// <summary>Правила профилей системы.</summary>
    public ObservableCollection<RuleRow> Rules { get; } = [];
    /// <summary>
    /// Rules also need at least one profile, because every rule row is built against the profile
    /// list.
    /// </summary>
    public bool CanEditRules => !IsNew && _profiles.Count > 0;

    /// <summary>Код системы, уникальный в каталоге.</summary>
    [ObservableProperty] private string _code = null!;

    [ObservableProperty] private string _name = null!;

    [ObservableProperty]
    private Option<Material>? _selectedMaterial;

    [ObservableProperty]
    private Option<SystemKind>? _selectedSystemKind;

    [ObservableProperty] private string _manufacturer = null!;
    /// <summary>
    /// Each text field below is checked against its range in Validate and turned into a decimal by
    /// ParseOrZero in ApplyTo.
    /// </summary>
    [ObservableProperty] private bool _isActive;

    /// <summary>Припуск на сварку на каждый конец заготовки, мм.</summary>
    [ObservableProperty] private string? _weldAllowancePerEndMm;

    [ObservableProperty] private string? _sawKerfMm;
    [ObservableProperty] private string _stockBarLengthsText = null!;

    [ObservableProperty] private string? _barEndTrimMm;
    [ObservableProperty] private string? _minReusableOffcutMm;
    [ObservableProperty] private string? _minFieldSizeMm;
    [ObservableProperty] private string? _minSashWidthMm;
    [ObservableProperty] private string? _minSashHeightMm;
    [ObservableProperty] private string? _maxSashWidthMm;
    [ObservableProperty] private string? _maxSashHeightMm;
    [ObservableProperty] private string? _maxDoorLeafWidthMm;
    [ObservableProperty] private string? _maxDoorLeafHeightMm;
    [ObservableProperty] private string? _maxSlidingSashWidthMm;
    [ObservableProperty] private string? _maxSlidingSashHeightMm;
    [ObservableProperty] private string? _minShapedSashSideMm;
    [ObservableProperty] private string? _maxShapedSashSlopeDeg;
    /// <summary>
    /// Copied to the system unchanged; Validate applies no condition to it.
    /// </summary>
    [ObservableProperty] private bool _shapedSashLimitsVerified;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(EditRuleCommand))]
    [NotifyCanExecuteChangedFor(nameof(RemoveRuleCommand))]
    private RuleRow? _selectedRule;

    /// <summary>Подставляет типовой припуск на сварку для выбранного материала.</summary>
    partial void OnSelectedMaterialChanged(Option<Material>? value)
    {
        WeldAllowancePerEndMm = DecimalParser.Format(ProfileSystem.DefaultWeldAllowance(value!.Value));
    }

    protected override string AddTitleKey => Keys.CatalogSystemAdd;
    protected override string EditTitleKey => Keys.CatalogSystemEdit;

    /// <summary>Переносит все поля формы в загруженную систему.</summary>
    public void ApplyTo(ProfileSystem s)
    {
        s.Code = Code.Trim();
        s.Name = Name.Trim();
        s.Material = SelectedMaterial!.Value;
        s.Kind = SelectedSystemKind!.Value;
        // A blank or whitespace-only manufacturer is stored as null; any other value is trimmed.
        s.Manufacturer = string.IsNullOrWhiteSpace(Manufacturer) ? null : Manufacturer.Trim();
        s.IsActive = IsActive;
        s.WeldAllowancePerEndMm = ReinforcementEditorViewModel.ParseOrZero(WeldAllowancePerEndMm);
        s.SawKerfMm = ReinforcementEditorViewModel.ParseOrZero(SawKerfMm);
        // The lengths text is normalized as it is stored. Validate has checked it through
        // StockLengths.Validate.
        s.StockBarLengths = StockLengths.Normalize(StockBarLengthsText);
        s.BarEndTrimMm = ReinforcementEditorViewModel.ParseOrZero(BarEndTrimMm);
        s.MinReusableOffcutMm = ReinforcementEditorViewModel.ParseOrZero(MinReusableOffcutMm);
        s.MinFieldSizeMm = ReinforcementEditorViewModel.ParseOrZero(MinFieldSizeMm);
        s.MinSashWidthMm = ReinforcementEditorViewModel.ParseOrZero(MinSashWidthMm);
        s.MinSashHeightMm = ReinforcementEditorViewModel.ParseOrZero(MinSashHeightMm);
        s.MaxSashWidthMm = ReinforcementEditorViewModel.ParseOrZero(MaxSashWidthMm);
        s.MaxSashHeightMm = ReinforcementEditorViewModel.ParseOrZero(MaxSashHeightMm);
        s.MaxDoorLeafWidthMm = ReinforcementEditorViewModel.ParseOrZero(MaxDoorLeafWidthMm);
        s.MaxDoorLeafHeightMm = ReinforcementEditorViewModel.ParseOrZero(MaxDoorLeafHeightMm);
        s.MaxSlidingSashWidthMm = ReinforcementEditorViewModel.ParseOrZero(MaxSlidingSashWidthMm);
        s.MaxSlidingSashHeightMm = ReinforcementEditorViewModel.ParseOrZero(MaxSlidingSashHeightMm);
        s.MinShapedSashSideMm = ReinforcementEditorViewModel.ParseOrZero(MinShapedSashSideMm);
        s.MaxShapedSashSlopeDeg = ReinforcementEditorViewModel.ParseOrZero(MaxShapedSashSlopeDeg);
        s.ShapedSashLimitsVerified = ShapedSashLimitsVerified;
        s.MullionJoint = SelectedMullionJoint!.Value;
        s.ThresholdJoint = SelectedThresholdJoint!.Value;
        s.BeadJoint = SelectedBeadJoint!.Value;
        s.GlassRounding = SelectedGlassRounding!.Value;
        s.ShapedGlassVerified = ShapedGlassVerified;
        // The cast truncates toward zero, so a value of 3.7 would be stored as 3. Validate rejects
        // non-integers before this point.
        s.DoorHingeCount = (int)ReinforcementEditorViewModel.ParseOrZero(DoorHingeCount);
        s.SashHandleHeightPercent = ReinforcementEditorViewModel.ParseOrZero(SashHandleHeightPercent);
        s.DoorHandleHeightMm = ReinforcementEditorViewModel.ParseOrZero(DoorHandleHeightMm);
    }

    protected override void Validate(ErrorCollector errors)
    {
        // Required returns the value it checked, or null. The duplicate test runs only when that
        // value exists.
        var code = errors.Required(nameof(Code), Code, CatalogLimits.CodeMaxLength);
        if (code is not null && _codes.Contains(code)) errors.Add(nameof(Code), Keys.CatalogCodeDuplicate);
        errors.Required(nameof(Name), Name, CatalogLimits.NameMaxLength);
        errors.MaxLength(nameof(Manufacturer), Manufacturer, 100);
        errors.Number(nameof(WeldAllowancePerEndMm), WeldAllowancePerEndMm, 0, 20);
        errors.Number(nameof(SawKerfMm), SawKerfMm, 0, 20);
        var lengths = StockLengths.Validate(StockBarLengthsText, nameof(StockBarLengthsText));
        if (lengths is not null) errors.Add(nameof(StockBarLengthsText), lengths);
        errors.Number(nameof(BarEndTrimMm), BarEndTrimMm, 0, 200);
        errors.Number(nameof(MinReusableOffcutMm), MinReusableOffcutMm, 0, 6000);
        errors.Number(nameof(MinFieldSizeMm), MinFieldSizeMm, 10, 6000);
        errors.Number(nameof(MinSashWidthMm), MinSashWidthMm, 100, 6000);
        errors.Number(nameof(MinSashHeightMm), MinSashHeightMm, 100, 6000);
        errors.Number(nameof(MaxSashWidthMm), MaxSashWidthMm, 100, 6000);
        errors.Number(nameof(MaxSashHeightMm), MaxSashHeightMm, 100, 6000);
        errors.Number(nameof(MaxDoorLeafWidthMm), MaxDoorLeafWidthMm, 100, 6000);
        errors.Number(nameof(MaxDoorLeafHeightMm), MaxDoorLeafHeightMm, 100, 6000);
        errors.Number(nameof(MaxSlidingSashWidthMm), MaxSlidingSashWidthMm, 100, 6000);
        errors.Number(nameof(MaxSlidingSashHeightMm), MaxSlidingSashHeightMm, 100, 6000);
        errors.Number(nameof(MinShapedSashSideMm), MinShapedSashSideMm, 0, 3000);
        errors.Number(nameof(MaxShapedSashSlopeDeg), MaxShapedSashSlopeDeg, 1, 89);
        // Number returns the parsed value when it can. For example, "2.5" is within 0..10, but it
        // differs from its truncation 2, so a second error asks for an integer.
        var hinges = errors.Number(nameof(DoorHingeCount), DoorHingeCount, 0, 10);
        if (hinges is { } n && n != decimal.Truncate(n)) errors.Add(nameof(DoorHingeCount), Keys.HingeCountMustBeInteger);
        errors.Number(nameof(SashHandleHeightPercent), SashHandleHeightPercent, 0, 100);
        errors.Number(nameof(DoorHandleHeightMm), DoorHandleHeightMm, 0, 3000);
        // Each minimum is compared with three maximums: sash, door leaf and sliding sash. All
        // three checks report on the minimum's field, so that field receives at most one
        // MinGreater error.
        Range(errors, nameof(MinSashWidthMm), MinSashWidthMm, MaxSashWidthMm);
        Range(errors, nameof(MinSashHeightMm), MinSashHeightMm, MaxSashHeightMm);
        Range(errors, nameof(MinSashWidthMm), MinSashWidthMm, MaxDoorLeafWidthMm);
        Range(errors, nameof(MinSashHeightMm), MinSashHeightMm, MaxDoorLeafHeightMm);
        Range(errors, nameof(MinSashWidthMm), MinSashWidthMm, MaxSlidingSashWidthMm);
        Range(errors, nameof(MinSashHeightMm), MinSashHeightMm, MaxSlidingSashHeightMm);
        // Curtain wall systems may not keep glazing rows that use a bead. Switching an existing
        // system to a curtain wall with such rows blocks saving.
        if (SelectedSystemKind!.Value == SystemKind.CurtainWall && GlazingRows.Any(a => a.BeadProfileId is not null))
            errors.Add(nameof(SelectedSystemKind), Keys.CurtainWallBeadBanned);
    }

    /// <summary>
    /// Adds MinGreater only when both texts parse, min exceeds max, and the label has no error yet.
    /// For example, 800 against 600 flags the minimum; 600 against 800, or an unparsable side, adds
    /// nothing.
    /// </summary>
    private static void Range(ErrorCollector errors, string label, string? min, string? max)
    {
        if (DecimalParser.TryParse(min, out var low) && DecimalParser.TryParse(max, out var high) && low > high && !errors.Has(label))
            errors.Add(label, Keys.MinGreater);
    }

    /// <summary>
    /// Opens the rule editor for a new rule (null) or an existing one, passing the other rules for
    /// comparison. If the editor is accepted, the result is added or replaced in place.
    /// </summary>
    private void OpenRuleEditor(RuleRow? row)
    {
        var existing = Rules.Where(a => !ReferenceEquals(a, row)).Select(a => a.ToRule(_systemId)).ToList();
        var editor = new RuleEditorViewModel(Loc, _systemId, _profiles, existing, row);
        RuleRow? result = null;
        // An edited rule keeps its row's Id, so it still refers to the same stored rule. A new
        // rule gets Id 0.
        editor.SetSaveHandler(() => { result = new RuleRow(Loc, editor.ToRule(row?.Id ?? 0), _profiles); return Task.FromResult(true); });
        if (!_dialogs.ShowEditor(editor) || result is null) return;
        // New rules are appended. An edited rule replaces the old row at its index, so the order
        // of the list is kept.
        if (row is null) Rules.Add(result);
        else Rules[Rules.IndexOf(row)] = result;
        SelectedRule = result;
    }

    [RelayCommand(CanExecute = nameof(CanEditRules))]
    private void AddRule() => OpenRuleEditor(null);

    [RelayCommand(CanExecute = nameof(HasSelectedRule))]
    private void EditRule()
    {
        if (SelectedRule is not null) OpenRuleEditor(SelectedRule);
    }

    [RelayCommand(CanExecute = nameof(HasSelectedRule))]
    private void RemoveRule()
    {
        if (SelectedRule is null) return;
        // The rule is removed only after the user confirms a prompt that names the rule's kind.
        if (_dialogs.Confirm(Loc.Format(Keys.CatalogRuleRemove, SelectedRule.KindText))) Rules.Remove(SelectedRule);
    }

    /// <summary>
    /// Needs an editable rule list and a selected rule, mirroring HasSelectedGlazingRow.
    /// </summary>
    private bool HasSelectedRule() => CanEditRules && SelectedRule is not null;
}
