/*
 * Keeps the constructor editor's bound state in step with the current Construction. Edits arrive
 * through MutateSelected and ApplyNumber and go to Modify. RefreshAnalysis then re-syncs
 * everything: it re-analyses the construction against the catalog, clears a stale selection,
 * rebuilds the error list, pickers and templates, and finishes with RefreshProperties.
 * RefreshProperties copies construction and selected-field values into the bound text and option
 * properties while _suppressEdit is held true, then raises change notifications and
 * DrawingInvalidated. Option lists are compared with SequenceEqual and reassigned only when their
 * contents differ. Material lists keep an unknown current code selectable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App.Localization;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;
using RalraRa.Drawing;
using RalraRa.App.Services;
using RalraRa.Data;
using RalraRa.Licensing;

namespace RalraRa.App.ViewModels.Constructor;

public sealed partial class ConstructorViewModel
{
    /// <summary>
    /// Applies a change to the selected node only. With no selection it returns before calling
    /// Modify. If the selected id is not a FieldNode in the construction Modify passes in, the
    /// callback runs but changes nothing.
    /// </summary>
    private void MutateSelected(Action<FieldNode> change)
    {
        if (SelectedNodeId is not { } id)
        {
            return;
        }

        Modify(c =>
        {
            // The node is looked up by id in the construction Modify hands to the callback, not in
            // the Construction property read outside it.
            if (c.Find(id) is FieldNode field)
            {
                change(field);
            }
        });
    }

    /// <summary>
    /// Commits a typed number only when a construction exists, the text parses, the value is
    /// positive and it differs from the current one. Every other case calls RefreshProperties,
    /// which rewrites the text boxes from the model. For example, typing "0" or "abc" puts back the
    /// stored value, and retyping the same width makes no Modify call.
    /// </summary>
    private void ApplyNumber(string text, Func<Construction, decimal> current, Action<Construction, decimal> apply)
    {
        if (Construction is { } c
            && DecimalParser.TryParse(text, out var value)
            && value > 0
            && value != current(c))
        {
            Modify(target => apply(target, value));
        }
        else
        {
            RefreshProperties();
        }
    }

    /// <summary>
    /// Returns the length a split's position is measured along. When the geometry has a layout for
    /// this divider, its SashSizeMm is used. Otherwise a horizontal split uses the construction
    /// height and any other split uses the width.
    /// </summary>
    private decimal HostLength(Construction construction, SplitNode split)
    {
        var layout = Geometry?.Divider(split.Id);
        return layout?.SashSizeMm
            ?? (split.Orientation == SplitOrientation.Horizontal
                ? construction.HeightMm
                : construction.WidthMm);
    }

    private void RefreshAnalysis()
    {
        // Analysis is null when either the construction or the catalog is missing, and
        // BuildErrorItems then yields an empty list.
        Analysis = Construction is { } construction && Catalog is not null
            ? ConstructionAnalyzer.Analyze(construction, Catalog)
            : null;
        // Clears a selection whose node no longer exists in the construction, so the picker
        // refreshes below never read a dangling SelectedField.
        if (SelectedNodeId is { } id && Construction?.Find(id) is null)
        {
            SelectedNodeId = null;
        }

        Errors = BuildErrorItems();
        RefreshProfilePickers();
        RefreshHardwarePickers();
        RefreshCurtainWallPickers();
        RefreshTemplates();
        OnPropertyChanged(nameof(OpeningLabel));
        OnPropertyChanged(nameof(FillLabel));
        OnPropertyChanged(nameof(SelectedNodeId));
        NotifyCommands();
        // RefreshProperties runs after the pickers and the selection cleanup, so the values it
        // copies reflect the final selection.
        RefreshProperties();
        UndoCommand.NotifyCanExecuteChanged();
        RedoCommand.NotifyCanExecuteChanged();
    }

    private void RefreshProperties()
    {
        // _suppressEdit stays true while the bound properties are written. The finally block
        // resets it even when a step throws.
        _suppressEdit = true;
        try
        {
            var construction = Construction;
            SelectedType = Types.FirstOrDefault(o => o.Value == construction?.Type);
            SelectedSystem = Systems.FirstOrDefault(o => o.Value == construction?.SystemCode);

            // The colour list is replaced only when its options differ, so an unchanged list keeps
            // the instance the view is bound to.
            if (!Colors.SequenceEqual(ColorOptions(construction?.ColorCode)))
            {
                Colors = ColorOptions(construction?.ColorCode);
            }

            SelectedColor = Colors.FirstOrDefault(o => o.Value == construction?.ColorCode);
            WidthText = construction is null ? string.Empty : FormatMm(construction.WidthMm);
            HeightText = construction is null ? string.Empty : FormatMm(construction.HeightMm);
            HasThreshold = construction?.HasThreshold ?? false;

            // With no construction there are no shape parameters, so all four shape texts are
            // blank and no shape kind is selected.
            var shape = construction is null ? null : ShapeParameters.Of(construction);
            SelectedShapeKind = ShapeKinds.FirstOrDefault(o => o.Value == shape?.Kind);
            ShapeLeftText = shape is null ? string.Empty : FormatMm(shape.LeftHeightMm);
            ShapeRightText = shape is null ? string.Empty : FormatMm(shape.RightHeightMm);
            ShapeFlatText = shape is null ? string.Empty : FormatMm(shape.FlatMm);
            ShapeRidgeText = shape is null ? string.Empty : FormatMm(shape.RidgeXMm);

            var field = SelectedField;
            SelectedHinge = Hinges.FirstOrDefault(o => o.Value == field?.Hinge);
            SelectedDirection = Directions.FirstOrDefault(o => o.Value == field?.Direction);
            // AvailableFills depends on the selected field, so it is re-announced before
            // SelectedFill is chosen from it.
            OnPropertyChanged(nameof(AvailableFills));
            OnPropertyChanged(nameof(IsSashDividerSelected));
            SelectedFill = AvailableFills.FirstOrDefault(o => o.Value == field?.Fill);
            SelectedSlideTo = SlideDirections.FirstOrDefault(o => o.Value == field?.SlideTo);
            SelectedTrack = Tracks.FirstOrDefault(o => o.Value == field?.Track);
            HasKeyLock = field?.HasKeyLock ?? false;
            if (!Glasses.SequenceEqual(GlassOptions(field?.GlassCode)))
            {
                Glasses = GlassOptions(field?.GlassCode);
            }

            // With no field selected, the glass is set to null explicitly. Otherwise
            // FirstOrDefault would match the leading "none" option, whose code is also null, and
            // the picker would show "no glass".
            SelectedGlass = field is null
                ? null
                : Glasses.FirstOrDefault(o => o.Value == field.GlassCode);
            var geometry = Geometry;
            // Curtain-wall grid sizes are shown as formatted millimetres joined by two spaces.
            // Rows are those of SelectedGridColumn.
            GridColumnsText = geometry is not null && IsCurtainWall
                ? string.Join("  ", CurtainWallGrid.Columns(geometry).Select(FormatMm))
                : string.Empty;
            GridRowsText = geometry is not null && IsCurtainWall
                ? string.Join("  ", CurtainWallGrid.Rows(geometry, SelectedGridColumn).Select(FormatMm))
                : string.Empty;

            var split = SelectedSplit;
            PositionFromStartText = split is null ? string.Empty : FormatMm(split.PositionMm);
            // The end distance is the host length minus the position. For example, a vertical
            // split at 450 in a 1200 wide construction with no divider layout shows 750.
            PositionFromEndText = split is null || construction is null
                ? string.Empty
                : FormatMm(HostLength(construction, split) - split.PositionMm);
        }
        finally
        {
            _suppressEdit = false;
        }

        // Notifications are raised after _suppressEdit is cleared, once every property has its new
        // value.
        OnPropertyChanged(nameof(WidthText));
        OnPropertyChanged(nameof(HeightText));
        OnPropertyChanged(nameof(SelectedType));
        OnPropertyChanged(nameof(SelectedSystem));
        OnPropertyChanged(nameof(SelectedColor));
        OnPropertyChanged(nameof(SelectedFill));
        OnPropertyChanged(nameof(SelectedHinge));
        OnPropertyChanged(nameof(SelectedDirection));
        OnPropertyChanged(nameof(SelectedSlideTo));
        OnPropertyChanged(nameof(SelectedTrack));
        OnPropertyChanged(nameof(HasKeyLock));
        OnPropertyChanged(nameof(SelectedGlass));
        OnPropertyChanged(nameof(PositionFromStartText));
        OnPropertyChanged(nameof(PositionFromEndText));
        OnPropertyChanged(nameof(HasThreshold));
        OnPropertyChanged(nameof(SelectedShapeKind));
        OnPropertyChanged(nameof(ShapeLeftText));
        OnPropertyChanged(nameof(ShapeRightText));
        OnPropertyChanged(nameof(ShapeFlatText));
        OnPropertyChanged(nameof(ShapeRidgeText));
        OnPropertyChanged(nameof(GridColumnsText));
        OnPropertyChanged(nameof(GridRowsText));
        SplitVerticalCommand.NotifyCanExecuteChanged();
        SplitHorizontalCommand.NotifyCanExecuteChanged();
        RemoveDividerCommand.NotifyCanExecuteChanged();
        SplitSashVerticalCommand.NotifyCanExecuteChanged();
        SplitSashHorizontalCommand.NotifyCanExecuteChanged();
        SplitStulpCommand.NotifyCanExecuteChanged();
        // Raised last, so listeners redraw from fully refreshed state.
        DrawingInvalidated?.Invoke(this, EventArgs.Empty);
    }

    private void RefreshProfilePickers()
    {
        var system = Catalog?.FindSystem(Construction?.SystemCode);
        var isCurtainWall = Construction?.Type is ConstructionType.CurtainWall;
        // The mullion code is the construction's own MullionProfileCode when set, else the
        // system's resolved mullion. It also serves as the transom fallback and the default
        // divider code.
        var mullion = Construction?.MullionProfileCode ?? Resolved(ProfileRole.Mullion);
        // The array is indexed by position and must match the order of ProfilePickers, because
        // picker i reads profiles[i]. The code below also reads index 3 (transom), 4 (sash) and 5
        // (bead). The loop assumes ProfilePickers has at most these ten entries.
        var profiles = new[]
        {
            Resolved(ProfileRole.Frame),
            Resolved(ProfileRole.VentFrame),
            Resolved(ProfileRole.Mullion),
            Resolved(ProfileRole.Transom) ?? mullion,
            Resolved(ProfileRole.Sash),
            Resolved(ProfileRole.Bead),
            Resolved(ProfileRole.Cap),
            Resolved(ProfileRole.PressurePlate),
            Resolved(ProfileRole.Stulp),
            Resolved(ProfileRole.Threshold),
        };
        var hasThreshold = Construction?.HasThreshold ?? false;
        var hasStulps = Construction?.Stulps.Any() == true;

        for (var i = 0; i < ProfilePickers.Count; i++)
        {
            // The roles follow the ones the construction uses (ProfilePinning): a curtain wall
            // has no frame or bead but its cap, pressure plate and, for a field with a sash, a vent frame;
            // mullion and transom serve both, under the curtain-wall labels there.
            var applicable = ProfilePickers[i].LabelKey switch
            {
                "Constructor_FrameProfile" or "Constructor_BeadProfile" => !isCurtainWall,
                "Constructor_VentFrameProfile" => isCurtainWall && (Construction?.Fields.Any(f =>
                        f.Fill.HasSash()) ?? false),
                "Constructor_ThresholdProfile" => hasThreshold,
                "Constructor_StulpProfile" => hasStulps,
                "Constructor_CapProfile" or
                    "Constructor_PressurePlateProfile"
                    => isCurtainWall,
                _ => true,
            };
            ProfilePickers[i].Refresh(
                Loc, system, Construction, profiles[i], applicable);
        }

        // Each hardware row is marked applicable only when its Kind is among the needs computed
        // for the construction. With no construction nothing is needed.
        IReadOnlyList<HardwareKind> needs = Construction is { } construction
            ? HardwareNeeds.Of(construction)
            : Array.Empty<HardwareKind>();
        foreach (var row in HardwarePickers)
        {
            row.Refresh(Loc, Catalog, system, Construction, needs.Contains(row.Kind));
        }

        OnPropertyChanged(nameof(HardwarePickers));

        // The sash picker defaults to the construction's SashProfileCode, else the resolved sash
        // profile. It applies only when the selected field's fill has a sash.
        var sashProfile = Construction?.SashProfileCode ?? profiles[4];
        FieldSashPicker.Refresh(
            Loc, system, Construction, sashProfile,
            SelectedField?.Fill.HasSash() ?? false);

        // A field counts as glazed only when one is selected and it has no Inner node.
        var glazed = SelectedField is { Inner: null };
        var beadProfile = Construction?.BeadProfileCode
            ?? profiles[5];
        var beadApplicable = glazed && !isCurtainWall;
        // When NoBead is set and no explicit bead code exists, the default entry is null instead
        // of the resolved bead.
        var beadDefault = Construction?.NoBead == true && Construction.BeadProfileCode is null
            ? null
            : beadProfile;
        // The bead picker needs a glazed, non-curtain-wall field, plus either glazing rules in the
        // system or a bead code already on the field. With a null system the Count comparison is
        // false.
        PaneBeadPicker.Refresh(
            Loc, system, Construction, beadDefault,
            beadApplicable && (system?.GlazingRules.Count > 0 || SelectedField?.BeadProfileCode is not null));
        foreach (var picker in GasketPickers)
        {
            picker.Refresh(Loc, Catalog, system, SelectedField, glazed);
        }

        OnPropertyChanged(nameof(GasketPickers));
        OnPropertyChanged(nameof(SelectedField));
        ResetGlazingCommand.NotifyCanExecuteChanged();
        // Uses the construction's TransomProfileCode, else the resolved transom, which itself
        // falls back to the mullion.
        var dividerCode = Construction?.TransomProfileCode ?? profiles[3];
        // The default entry names what a divider without its own code takes: the transom for a
        // horizontal sash divider, otherwise the mullion.
        DividerPicker.Refresh(
            Loc, system, Construction,
            IsSashDividerSelected && !IsSplitVertical() ? dividerCode : mullion,
            IsSashDividerSelected);
    }

    /// <summary>
    /// Returns an empty list without an analysis. An error whose Field is not a Guid gets a null id
    /// and cannot select a node.
    /// </summary>
    private List<ConstructionErrorItem> BuildErrorItems()
    {
        if (Analysis is not { } analysis)
        {
            return [];
        }

        // An error that names a node carries its id, so choosing the error can select the node.
        return analysis.Errors
            .Select(e => new ConstructionErrorItem(Guid.TryParse(e.Field, out var id) ? id : null, Loc.Text(e)))
            .ToList();
    }

    /// <summary>Why a template does not fit the construction's system, or null when it fits.</summary>
    private string? TemplateMissingText(ConstructionTemplate template)
    {
        // Without a resolved system profile every template is treated as fitting.
        if (SystemProfile is not { } system)
        {
            return null;
        }

        // Missing profiles are reported first. Otherwise a curtain-wall mismatch takes precedence
        // over a sliding-frame mismatch, and either is localised. Null means the template fits.
        return MissingText(ProfileRequirements.MissingForTemplate(system, template))
            ?? (CurtainWalls.TemplateMismatch(system, template) ?? SlidingFrames.TemplateMismatch(system, template)) switch
            {
                { } refusal => Loc.Text(refusal),
                null => null,
            };
    }

    private Construction? Template(ConstructionTemplate template, string? systemCode = null)
    {
        // The system code falls back from the argument to the current construction, then to the
        // first offered system, and finally to an empty string.
        var system = systemCode ?? Construction?.SystemCode ?? Systems.FirstOrDefault()?.Value ?? string.Empty;
        // The current construction's colour, else the catalog's first.
        var color = Construction is not null
            ? Construction.ColorCode
            : Catalog?.Colors.FirstOrDefault(c => !c.IsArchived)?.Code;
        // Reuses the first glass code set on any field. Otherwise it takes the first catalog glass
        // that is not archived.
        var glass = Construction?.Fields.Select(f => f.GlassCode).FirstOrDefault(c => c is not null)
            ?? Catalog?.Glasses.FirstOrDefault(g => !g.IsArchived)?.Code;
        var construction = ConstructionTemplates.Create(template, system, color, glass);
        if (Catalog is not null)
        {
            // Glazing defaults from the catalog are applied only when a catalog is loaded. Without
            // one, the template is returned as created.
            GlazingTable.ApplyAll(construction, Catalog);
        }

        return construction;
    }

    /// <summary>
    /// Rebuilds the enum-based option lists in the current localisation under _suppressEdit, then
    /// recomputes the template items, whose texts are localised too.
    /// </summary>
    private void RefreshOptions()
    {
        _suppressEdit = true;
        try
        {
            Types = Loc.EnumOptions<ConstructionType>();
            ShapeKinds = Loc.EnumOptions<ShapeKind>();
            Fills = Loc.EnumOptions<FieldFill>();
            Hinges = Loc.EnumOptions<HingeSide>();
            Directions = Loc.EnumOptions<OpeningDirection>();
            SlideDirections = Loc.EnumOptions<SlideDirection>();
            RefreshTemplates();
        }
        finally
        {
            _suppressEdit = false;
        }
    }

    private void RefreshTemplates()
    {
        // One item is built for every ConstructionTemplate value, carrying its localised name and
        // its missing-requirements text. The list is reassigned only when an item differs, for
        // example after a system change.
        var templates = Enum.GetValues<ConstructionTemplate>()
            .Select(t => new TemplateItem(t, Loc.EnumText(t), TemplateMissingText(t)))
            .ToList();
        if (!templates.SequenceEqual(Templates))
        {
            Templates = templates;
        }
    }

    /// <summary>
    /// Does nothing without a catalog. Unlike RefreshProperties, it reassigns the colour and glass
    /// lists unconditionally.
    /// </summary>
    private void RefreshSwatches()
    {
        if (Catalog is null)
        {
            return;
        }

        _suppressEdit = true;
        try
        {
            Colors = ColorOptions(Construction?.ColorCode);
            Glasses = GlassOptions(SelectedField?.GlassCode);
        }
        finally
        {
            _suppressEdit = false;
        }
    }

    private List<Option<string>> ColorOptions(string? current)
    {
        return MaterialOptions(Loc["Constructor_NoColor"], Catalog?.Colors ?? [], current);
    }

    private List<Option<string>> GlassOptions(string? current)
    {
        return MaterialOptions(Loc["Constructor_NoGlass"], Catalog?.Glasses ?? [], current);
    }

    /// <summary>The selectable materials of a set; a current code missing
    /// from them stays selectable under its own code.</summary>
    private List<Option<string>> MaterialOptions(string noneLabel, IEnumerable<ICatalogMaterial> materials, string? current)
    {
        // Only materials not archived are offered. The first option is always the "none" entry
        // with a null code.
        var offered = materials.Where(m => !m.IsArchived).ToList();
        var options = new List<Option<string>> { new(null, noneLabel) };
        options.AddRange(offered.Select(m => new Option<string>(m.Code, m.Name)));
        // A current code that matches no offered material is appended under its own code, so loading an
        // older construction does not drop its value.
        if (current is not null && !offered.Any(m => m.Code == current))
        {
            // For example, a current code "X" absent from the offered materials gives: none, the
            // offered materials, then "X" labelled through MissingCodeOption.
            options.Add(new Option<string>(current, Loc.Format(Keys.Loc.MissingCodeOption, current)));
        }

        return options;
    }


    /// <summary>
    /// Millimetre values use the same formatting DecimalParser reads back, so a displayed value can
    /// be parsed again by ApplyNumber.
    /// </summary>
    private static string FormatMm(decimal mm) => DecimalParser.Format(mm);

    /// <summary>
    /// Both flags derive from _orderEdit, so exactly one of them is true at any time.
    /// </summary>
    public bool IsEditingOrderItem => _orderEdit is not null;

    public bool IsNotEditingOrderItem => _orderEdit is null;

    /// <summary>
    /// Shows the order number, item position and item name while an order item is being edited, and
    /// is empty otherwise.
    /// </summary>
    public string OrderItemBannerText => _orderEdit is { } edit
        ? Loc.Format("Constructor_EditingOrderItem", edit.OrderNumber, edit.Item.Position, edit.Item.Name)
        : string.Empty;
}
