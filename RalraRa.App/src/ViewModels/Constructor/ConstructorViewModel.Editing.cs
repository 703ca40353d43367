/*
 * Backs the constructor page's selection panel and its editing and file commands. Display
 * properties are derived on each read from the selected node or split, the computed Geometry and
 * the Construction, and their text is localized through Loc. Construction edits go through Modify,
 * which passes an action to _history so it can be undone. The checked overload first applies the
 * edit to a deep clone and compares it with the catalog. If the catalog refuses the edit, the edit
 * is still executed and then undone by a report step. Open, save and export ask _dialogs for paths
 * and report errors, and editing and exporting first pass through _gate.
 */
using System.Collections.Generic;
using System.Linq;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;
using RalraRa.Drawing;
using CommunityToolkit.Mvvm.Input;

namespace RalraRa.App.ViewModels.Constructor;

public sealed partial class ConstructorViewModel : PageViewModel
{
    /// <summary>
    /// True only when a field is selected and its Inner is null. With no selection it is false.
    /// </summary>
    public bool ShowGlass => SelectedField is { Inner: null };

    /// <summary>
    /// Looks up the divider by the selected split's id. A null Geometry or an id with no divider
    /// gives false instead of throwing.
    /// </summary>
    public bool IsStulpSelected => SelectedSplit is not null
        && Geometry?.Divider(SelectedSplit.Id)?.IsStulp == true;

    public bool IsStulpUnverified => SelectedSplit is not null
        && Geometry?.Divider(SelectedSplit.Id)?.IsUnverified == true;

    /// <summary>
    /// Empty when no split is selected. When the divider cannot be found, an empty profile code is
    /// formatted into the message.
    /// </summary>
    public string StulpUnverifiedText => SelectedSplit is null ? string.Empty
        : Loc.Format("Bom_StulpUnverified", Geometry?.Divider(SelectedSplit.Id)?.Profile.Code ?? string.Empty);

    public string StulpPassiveText => Loc[SelectedSplit?.FirstIsPassive == true
        ? Keys.ConstructorStulpPassiveFirst
        : Keys.ConstructorStulpPassiveSecond];

    /// <summary>
    /// A split counts as a sash divider when the construction can find a sash that owns its id.
    /// </summary>
    public bool IsSashDividerSelected => SelectedSplit is not null
        && Construction?.FindSashOwner(SelectedSplit.Id) is not null;

    public string PositionHint => Loc[IsSashDividerSelected
        ? Keys.ConstructorSashPositionHint
        : Keys.ConstructorPositionHint];

    /// <summary>
    /// A null selection or a fill without a hinge side hides the hinge editor.
    /// </summary>
    public bool ShowHinge => SelectedField?.Fill.HasHingeSide() == true;

    public bool ShowDirection => SelectedField?.Fill is { } fill
        && fill.HasSash()
        && !fill.IsSliding();

    public bool ShowSliding => SelectedField?.Fill.IsSliding() == true;

    /// <summary>
    /// The track picker appears only for sliding fills whose frame profile has more than one track.
    /// A null TrackCount or a count of 1 hides it.
    /// </summary>
    public bool ShowTrack => ShowSliding && Geometry?.Frame.Profile.TrackCount is > 1;

    public string FieldSizesText
    {
        get
        {
            // A selected pane is checked before fields and shows exactly two lines, light and
            // glass.
            if (SelectedNodeId is { } paneId && Geometry?.Pane(paneId) is { } pane)
            {
                return string.Join(Environment.NewLine,
                    Loc.Format(Keys.ConstructorFieldSizeLight, FormatMm(pane.Light.Width), FormatMm(pane.Light.Height)),
                    Loc.Format(Keys.ConstructorFieldSizeGlass, FormatMm(pane.Glass.Width), FormatMm(pane.Glass.Height)));
            }

            // The id may name neither a pane nor a field, such as a divider. In that case no size
            // text is shown.
            if (SelectedNodeId is not { } fieldId || Geometry?.Field(fieldId) is not { } @field)
            {
                return string.Empty;
            }

            var lines = new List<string>
            {
                Loc.Format(Keys.ConstructorFieldSizeLight, FormatMm(@field.Light.Width), FormatMm(@field.Light.Height)),
            };
            // The sash outer size line is added only when the field has a sash.
            if (@field.Sash is { } sash)
            {
                lines.Add(Loc.Format(Keys.ConstructorFieldSizeSashOuter, FormatMm(sash.Outer.Width), FormatMm(sash.Outer.Height)));
            }

            // A divided field has no single glass size, so it stops here. For example, a divided
            // field with a sash shows only the light and sash outer lines.
            if (@field.IsDivided)
            {
                return string.Join(Environment.NewLine, lines);
            }

            lines.Add(Loc.Format(Keys.ConstructorFieldSizeGlass, FormatMm(@field.Glass.Width), FormatMm(@field.Glass.Height)));
            return string.Join(Environment.NewLine, lines);
        }
    }

    public string FieldRuleWarnings
    {
        get
        {
            if (SelectedNodeId is not { } id || Geometry is not { } geometry)
            {
                return string.Empty;
            }

            var pane = geometry.Pane(id);
            // Uses the selected pane alone, or every pane of the selected field. If the id matches
            // neither, the empty array yields an empty string.
            var panes = pane is not null ? new[] { pane } : geometry.Field(id)?.Panes ?? [];
            // Distinct drops an issue reported by several panes of the same field, so it is listed
            // once.
            return string.Join(Environment.NewLine,
                panes.SelectMany(p => p.RuleIssues).Distinct().Select(issue => Loc.Format(issue.MessageKey, issue.Args)));
        }
    }

    /// <summary>
    /// Rebuilds the whole warnings string on each read.
    /// </summary>
    public bool HasFieldRuleWarnings => FieldRuleWarnings.Length > 0;

    private bool IsSplitVertical() => SelectedSplit?.Orientation == SplitOrientation.Vertical;

    /// <summary>
    /// Vertical splits always read from left and right. Horizontal sash dividers are measured from
    /// the bottom, and other horizontal splits from the top. PositionEndLabel mirrors this choice.
    /// </summary>
    public string PositionStartLabel => Loc[IsSplitVertical()
        ? Keys.ConstructorPositionFromLeft
        : IsSashDividerSelected ? Keys.ConstructorPositionFromBottom : Keys.ConstructorPositionFromTop];

    public string PositionEndLabel => Loc[IsSplitVertical()
        ? Keys.ConstructorPositionFromRight
        : IsSashDividerSelected ? Keys.ConstructorPositionFromTop : Keys.ConstructorPositionFromBottom];

    /// <summary>
    /// The stulp title wins over the sash and plain titles, and orientation decides only within
    /// those last two.
    /// </summary>
    public string SplitTitle => Loc[IsStulpSelected
        ? Keys.ConstructorSplitTitleStulp
        : IsSashDividerSelected
            ? IsSplitVertical()
                ? Keys.ConstructorSplitTitleSashVertical
                : Keys.ConstructorSplitTitleSashHorizontal
            : IsSplitVertical()
                ? Keys.ConstructorSplitTitleVertical
                : Keys.ConstructorSplitTitleHorizontal];

    public string PositionRangeText
    {
        get
        {
            if (SelectedNodeId is not { } id || Geometry?.Divider(id) is not { } divider)
            {
                return string.Empty;
            }

            // Rounding inward keeps the shown range inside the real bounds. For example, a minimum
            // of 312.4 and a maximum of 887.6 display as 313 to 887.
            return Loc.Format(Keys.ConstructorPositionRange,
                FormatMm(Math.Ceiling(divider.MinPositionMm)),
                FormatMm(Math.Floor(divider.MaxPositionMm)));
        }
    }

    /// <summary>
    /// Only the id is stored. Every selection-dependent property above is derived from it.
    /// </summary>
    public void Select(Guid? nodeId)
    {
        SelectedNodeId = nodeId;
    }

    /// <summary>
    /// Re-raises history and geometry notifications and rebuilds the parameter editors, so that
    /// every localized text is read again in the new language.
    /// </summary>
    protected override void OnLanguageChanged()
    {
        NotifyHistoryStateChanged();
        NotifyGeometryChanged();
        RefreshParameterEditors();
    }

    [RelayCommand(CanExecute = nameof(CanApplyTemplate))]
    private void ApplyTemplate(TemplateItem? template)
    {
        if (template is null || _history is null)
        {
            return;
        }

        // Passes no system code, unlike the reopen offer in ShowModelRefusal. The selection is
        // cleared so that no id from the replaced construction stays selected.
        _history.Replace(Template(template.Template, null));
        SelectedNodeId = null;
    }

    /// <summary>
    /// A template that reports MissingText cannot be applied.
    /// </summary>
    private static bool CanApplyTemplate(TemplateItem? template) => template is not null && template.MissingText is null;

    [RelayCommand(CanExecute = nameof(CanSplitVertical))]
    private void SplitVertical() => Split(SplitOrientation.Vertical);

    [RelayCommand(CanExecute = nameof(CanSplitHorizontal))]
    private void SplitHorizontal() => Split(SplitOrientation.Horizontal);

    private bool CanSplitVertical() => IsFieldSelected && VerticalMissingText is null;

    private bool CanSplitHorizontal() => IsFieldSelected && HorizontalMissingText is null;

    [RelayCommand(CanExecute = nameof(CanSplitSashVertical))]
    private void SplitSashVertical() => SplitSash(SplitOrientation.Vertical);

    [RelayCommand(CanExecute = nameof(CanSplitSashHorizontal))]
    private void SplitSashHorizontal() => SplitSash(SplitOrientation.Horizontal);

    private bool CanSplitSashVertical() => CanSplitPaneOrSash() && VerticalMissingText is null;

    private bool CanSplitSashHorizontal() => CanSplitPaneOrSash() && HorizontalMissingText is null;

    private bool CanSplitPaneOrSash()
    {
        // Sash splitting needs either a selected pane, or a field whose Inner is null and whose
        // fill has a sash.
        return IsPaneSelected || SelectedField is { Inner: null } field && field.Fill.HasSash();
    }

    private void SplitSash(SplitOrientation orientation)
    {
        if (SelectedNodeId is not { } id || Geometry is not { } geometry)
        {
            return;
        }

        // Read into a local so that the lambda uses the selection as it was when the command ran.
        var isPane = IsPaneSelected;

        // A pane inside a sash is divided as a field of that sash; a field's undivided sash gets its own division.
        Modify(construction => _ = isPane
            ? ConstructionEditor.SplitField(construction, geometry, id, orientation)
            : ConstructionEditor.SplitSash(construction, geometry, id, orientation));
    }

    [RelayCommand(CanExecute = nameof(CanSplitStulp))]
    private void SplitStulp()
    {
        if (SelectedNodeId is not { } id || Geometry is not { } geometry)
        {
            return;
        }

        Modify(construction => ConstructionEditor.SplitStulp(construction, geometry, id));
    }

    /// <summary>
    /// A stulp also needs a selected frame field with no missing-profile text. It is refused when
    /// the field's parent is a FalseMullion divider.
    /// </summary>
    private bool CanSplitStulp() => IsFrameFieldSelected && StulpMissingText is null
        && SelectedNodeId is { } id
        && Construction?.FindParent(id) is not { Divider: DividerKind.FalseMullion };

    [RelayCommand]
    private void ToggleStulpPassive()
    {
        if (SelectedSplit is not { } split)
        {
            return;
        }

        Modify(construction =>
        {
            // The split is looked up again in the construction handed to the edit, not taken from
            // the SelectedSplit object. If the id no longer names a SplitNode, the edit does
            // nothing.
            if (construction.Find(split.Id) is SplitNode stulp)
                ConstructionEditor.SwapStulp(stulp);
        });
    }

    [RelayCommand(CanExecute = nameof(IsSplitSelected))]
    private void RemoveDivider()
    {
        if (SelectedSplit is not { } split || Construction is not { } construction)
        {
            return;
        }

        // The edit gate is checked before the removal is classified, so a blocked user sees no
        // removal dialogs.
        if (!_gate.EnsureCanEdit())
        {
            return;
        }

        // The outcome decides the response. Not a divider returns silently. The two blocked cases
        // show info and stop. A removal that drops a sash goes ahead only after the user confirms.
        var removal = ConstructionEditor.CheckRemoveDivider(construction, split.Id);
        if (removal == DividerRemoval.NotADivider)
        {
            return;
        }

        if (removal == DividerRemoval.BlockedByInnerDividers)
        {
            _dialogs.ShowInfo(Loc[Keys.SelectionRemoveSplitImpossible]);
            return;
        }

        if (removal == DividerRemoval.BlockedByStulp)
        {
            _dialogs.ShowInfo(Loc[Keys.SelectionRemoveSplitForbidden]);
            return;
        }

        if (removal == DividerRemoval.LosesSash && !_dialogs.Confirm(Loc[Keys.ConstructorRemoveSplitDropsSash]))
        {
            return;
        }

        // Filled from inside the edit with the id of the node returned by RemoveDivider. It stays
        // null when that call returns null.
        Guid? selection = null;
        Modify(construction => selection = ConstructionEditor.RemoveDivider(construction, split.Id)?.Id);
        SelectedNodeId = selection;
    }

    [RelayCommand(CanExecute = nameof(CanUndo))]
    private void Undo()
    {
        _history?.Undo();
    }

    /// <summary>
    /// With no history loaded, neither undo nor redo is offered.
    /// </summary>
    private bool CanUndo() => _history?.CanUndo ?? false;

    [RelayCommand(CanExecute = nameof(CanRedo))]
    private void Redo()
    {
        _history?.Redo();
    }

    private bool CanRedo() => _history?.CanRedo ?? false;

    [RelayCommand]
    private void OpenProject()
    {
        if (_history is null)
        {
            return;
        }

        var path = _dialogs.PickOpenFile(Loc[Keys.ConstructorDialogFilterWindow]);
        // A null path means the dialog was cancelled.
        if (path is null)
        {
            return;
        }

        try
        {
            // Deserializing happens before the selection is cleared and the history reset, so a
            // bad file leaves the current construction and selection untouched.
            var construction = ConstructionSerializer.Deserialize(File.ReadAllText(path));
            SelectedNodeId = null;
            _history.Reset(construction);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ConstructionFormatException)
        {
            // Only I/O, access and format errors are reported here. Other exceptions propagate.
            _dialogs.ShowError(Loc.Format(Keys.ConstructorOpenProjectError, ex.Message));
        }
    }

    [RelayCommand]
    private void SaveProject()
    {
        if (!_gate.EnsureCanEdit())
        {
            return;
        }

        if (Construction is not { } construction)
        {
            return;
        }

        // The suggested name joins the formatted width and height with the separator and suffix
        // constants, and these are not passed through Loc.
        var suggested = $"{FormatMm(construction.WidthMm)}{Keys.ConstructorDialogNameSeparator}{FormatMm(construction.HeightMm)}{Keys.ConstructorDialogNameProjectSuffix}";
        var path = _dialogs.PickSaveFile(Loc[Keys.ConstructorDialogFilterWindow], suggested, null);
        if (path is null)
        {
            return;
        }

        try
        {
            // Pinning works on a deep clone so that the live construction in the history is not
            // changed. It runs only when a catalog is loaded.
            var copy = construction.DeepClone();
            if (Catalog is { } catalog)
            {
                MaterialPinning.Pin(copy, catalog);
            }

            File.WriteAllText(path, ConstructionSerializer.Serialize(copy));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError(Loc.Format(Keys.ConstructorSaveProjectError, ex.Message));
        }
    }

    [RelayCommand]
    private void ExportImage()
    {
        // Unlike saving, a missing construction is reported to the user rather than ignored.
        if (Geometry is not { } geometry || Construction is not { } construction)
        {
            _dialogs.ShowError(Loc[Keys.ConstructorValidateErrorNoConstruction]);
            return;
        }

        if (!_gate.EnsureCanExport())
        {
            return;
        }

        var suggested = $"{FormatMm(construction.WidthMm)}{Keys.ConstructorDialogNameSeparator}{FormatMm(construction.HeightMm)}{Keys.ConstructorDialogNameDrawingSuffix}";
        var path = _dialogs.PickSaveFile(Loc[Keys.ConstructorDialogFilterPng], suggested, null);
        if (path is null)
        {
            return;
        }

        // The with-expression copies DrawingOptions, and only a trial license adds the demo
        // watermark.
        var options = DrawingOptions with
        {
            Watermark = _licensing.Current.IsTrial() ? Loc[Keys.WatermarkDemo] : null
        };
        // The pixel size is computed once and used by both the SVG and PNG branches.
        var (width, height) = ConstructionImageExporter.SizeFor(geometry, 2000);
        try
        {
            // The save dialog offers PNG and SVG; the chosen file's extension says which is written.
            if (string.Equals(Path.GetExtension(path), ".svg", StringComparison.OrdinalIgnoreCase))
                File.WriteAllText(path, ConstructionSvgExporter.ExportSvg(geometry, options, width, height));
            else
                File.WriteAllBytes(path, ConstructionImageExporter.ExportPng(geometry, options, width, height));
            _dialogs.ShowInfo(Loc.Format(Keys.ConstructorExportImageOk, path));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Export failures reuse the save-project error text.
            _dialogs.ShowError(Loc.Format(Keys.ConstructorSaveProjectError, ex.Message));
        }
    }

    [RelayCommand]
    private void ExportDxf()
    {
        if (Geometry is not { } geometry || Construction is not { } construction)
        {
            _dialogs.ShowError(Loc[Keys.ConstructorValidateErrorNoConstruction]);
            return;
        }

        if (!_gate.EnsureCanExport())
        {
            return;
        }

        var suggested = $"{FormatMm(construction.WidthMm)}{Keys.ConstructorDialogNameSeparator}{FormatMm(construction.HeightMm)}{Keys.ConstructorDialogNameDxfSuffix}";
        var path = _dialogs.PickSaveFile(Loc[Keys.ConstructorDialogFilterDxf], suggested, null);
        if (path is null)
        {
            return;
        }

        try
        {
            // The using block closes the file before success is reported.
            using (var stream = File.Create(path))
            {
                // The DXF writer receives only the handle heights from DrawingOptions, plus the
                // same trial watermark rule used for images.
                ConstructionDxfExporter.Write(stream, geometry, DrawingOptions.HandleHeights, _licensing.Current.IsTrial() ? Loc[Keys.WatermarkDemo] : null);
            }

            _dialogs.ShowInfo(Loc.Format(Keys.ConstructorExportImageOk, path));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError(Loc.Format(Keys.ConstructorSaveProjectError, ex.Message));
        }
    }

    /// <summary>
    /// Parses a list of values separated by semicolons or spaces and applies it through move. For
    /// current [600, 800], the input "600; 750" parses to [600, 750] and is tried. The input "600"
    /// fails the count check, and "600 800" is unchanged. Any rejection calls RefreshProperties
    /// instead of editing.
    /// </summary>
    private void ApplyRange(string text, IReadOnlyList<decimal> current, Func<Construction, IReadOnlyList<decimal>, bool> move)
    {
        var parts = text.Split(separator: [';', ' '], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var parsed = new List<decimal>();
        foreach (var part in parts)
        {
            // One unparsable entry, or a value of zero or less, rejects the whole input.
            if (!DecimalParser.TryParse(part, out var value) || value <= 0)
            {
                RefreshProperties();
                return;
            }

            parsed.Add(value);
        }

        if (Construction is not { } construction || parsed.Count != current.Count || parsed.SequenceEqual(current))
        {
            RefreshProperties();
            return;
        }

        // move runs twice, once as a trial on a clone and then again through the history. It must
        // therefore give the same result on equal input, and a false result leaves the history
        // untouched.
        if (!move(construction.DeepClone(), parsed))
        {
            RefreshProperties();
            return;
        }

        Modify(copy => move(copy, parsed));
    }

    private void Split(SplitOrientation orientation)
    {
        if (SelectedNodeId is not { } id || Geometry is not { } geometry)
        {
            return;
        }

        Modify(construction => ConstructionEditor.SplitField(construction, geometry, id, orientation));
    }

    private void Modify(Action<Construction> edit)
    {
        // Without a loaded history the edit is dropped.
        _history?.Execute(edit);
    }

    private void Modify(Action<Construction> edit, Func<IReadOnlyList<ProfileRole>, string?> missingText, Action<ValidationError>? slidingRefusal = null)
    {
        // Without a construction or catalog, the catalog checks are skipped and the edit is
        // applied directly.
        if (Construction is not { } current || Catalog is not { } catalog)
        {
            Modify(edit);
            return;
        }

        // The edit runs first on a deep clone so that it can be compared with the current state.
        var preview = current.DeepClone();
        edit(preview);

        // A curtain-wall mismatch is checked first. The sliding-frame check runs only when that
        // check finds none.
        var refusal = CurtainWalls.NewMismatch(current, preview, catalog) ?? SlidingFrames.NewMismatch(current, preview, catalog);
        // Missing profile roles are looked for only when nothing was refused, so at most one kind
        // of report is shown.
        var missing = refusal is null ? ProfileRequirements.NewlyMissingRoles(current, preview, catalog) : Array.Empty<ProfileRole>();
        if (missing.Count > 0 || refusal is not null)
        {
            void Report()
            {
                if (refusal is not null)
                {
                    ShowModelRefusal(refusal);
                    if (_history?.CanUndo == true)
                    {
                        _history.Undo();
                    }

                    SelectedNodeId = null;
                    slidingRefusal?.Invoke(refusal);
                }
                else
                {
                    _dialogs.ShowInfo(Loc.Format(Keys.ConstructorPartialTemplateInfo, missingText(missing)));
                    if (_history?.CanUndo == true)
                    {
                        _history.Undo();
                    }

                    SelectedNodeId = null;
                }
            }

            // With a synchronization context, the report is posted so that it runs after the edit
            // below has been executed. Its Undo then removes that edit.
            var context = SynchronizationContext.Current;
            if (context is not null)
            {
                context.Post(_ => Report(), null);
            }
            else
            {
                Report();
            }
        }

        // The edit is executed even when it is refused or leaves roles missing. Report undoes it
        // afterwards.
        Modify(edit);
    }

    private void ShowModelRefusal(ValidationError refusal)
    {
        // The two model-refusal keys show a fixed check title. Any other key is formatted with its
        // own arguments.
        var text = refusal.MessageKey switch
        {
            Keys.CurtainWallCatalogModelRefused => Loc[Keys.ConstructorTemplateCheckTitle],
            Keys.SlidingFrameModelRefused => Loc[Keys.ConstructorSlidingCheckTitle],
            _ => Loc.Format(refusal.MessageKey, refusal.Args)
        };

        _dialogs.ShowInfo(text);
    }

    private void ShowModelRefusal(string systemCode, ValidationError refusal)
    {
        // Picks the phrase that describes what the system cannot build. Keys not listed fall back
        // to the generic phrase.
        var what = refusal.MessageKey switch
        {
            Keys.CurtainWallCatalogModelRefused => Keys.TemplateMismatchWhatCurtainWall,
            Keys.SlidingFrameCatalogModelRefused => Keys.TemplateMismatchWhatSliding,
            Keys.CurtainWallCatalogPanelRefused => Keys.TemplateMismatchWhatCurtainWallPanel,
            _ => Keys.TemplateMismatchWhatGeneric
        };

        var story = Loc.Format(what, systemCode);
        var system = Catalog?.FindSystem(systemCode);
        var template = system is null
            ? null
            : TemplateForModel(system);
        // No matching system, or no template the system fits, leaves only the explanation and no
        // offer to reopen.
        if (template is null)
        {
            _dialogs.ShowInfo(story);
            return;
        }

        if (!_dialogs.Confirm(story + Environment.NewLine + Environment.NewLine + Loc.Format(Keys.TemplateMismatchOfferReopen, Loc.EnumText(template.Value), systemCode)))
        {
            return;
        }

        // system is not null here, because a template is found only when the system was.
        _history?.Replace(Template(template.Value, system!.Code));
        SelectedNodeId = null;
    }

    private static ConstructionTemplate? TemplateForModel(ProfileSystem system)
    {
        // SingleSashWindow is placed first so that it is preferred, and the rest follow in enum
        // order. Only the first fitting template is used.
        var all = new ConstructionTemplate[] { ConstructionTemplate.SingleSashWindow }.Concat(Enum.GetValues<ConstructionTemplate>());
        // Casting to nullable lets FirstOrDefault return null when no template fits, instead of
        // the enum's default value.
        return all.Cast<ConstructionTemplate?>().FirstOrDefault(template => !TemplateMismatches(system, template!.Value));
    }

    private static bool TemplateMismatches(ProfileSystem system, ConstructionTemplate template)
    {
        // A template counts as mismatched if any of the three checks reports a problem.
        return CurtainWalls.TemplateMismatch(system, template) is not null
            || ProfileRequirements.MissingForTemplate(system, template) is not null
            || SlidingFrames.TemplateMismatch(system, template) is not null;
    }
}
