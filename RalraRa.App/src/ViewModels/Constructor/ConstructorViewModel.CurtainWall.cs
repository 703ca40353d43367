/*
 * Exposes the curtain wall grid inputs and what is selected in the drawing. A node id picked there
 * is resolved against the current construction to a field or a split, and the flags derived from
 * it decide which editors apply. Changing SelectedNodeId re-evaluates whether the split, stulp and
 * remove-divider commands can run. The selected field's fill, hinge, direction, slide, track, lock
 * and glass choices are held here.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;

namespace RalraRa.App.ViewModels.Constructor;

/// <summary>
/// Curtain wall grid and the selection of fields and dividers.
/// </summary>
public sealed partial class ConstructorViewModel
{
    public bool IsCurtainWall => Construction?.Type == ConstructionType.CurtainWall;

    /// <summary>
    /// Grid sizes are kept as raw text, starting at 2 columns by 2 rows.
    /// </summary>
    [ObservableProperty] public partial string GridColumnsText { get; set; } = "2";
    [ObservableProperty] public partial string GridRowsText { get; set; } = "2";

    // Grid column of the selected node; the first column when nothing is drawn.
    private int SelectedGridColumn => Geometry is { } geometry
        ? CurtainWallGrid.ColumnOf(geometry, SelectedNodeId) : 1;

    /// <summary>
    /// The label names the column the row count applies to. With no geometry, SelectedGridColumn
    /// falls back to 1, so the label shows column 1.
    /// </summary>
    public string GridRowsLabel => Loc.Format("Constructor_GridRows",
        SelectedGridColumn);

    /// <summary>
    /// Node selected in the drawing; the split and divider commands depend on it.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SplitVerticalCommand), nameof(SplitHorizontalCommand),
        nameof(RemoveDividerCommand), nameof(SplitSashVerticalCommand),
        nameof(SplitSashHorizontalCommand), nameof(SplitStulpCommand))]
    public partial Guid? SelectedNodeId { get; set; }

    /// <summary>
    /// Null when nothing is selected, when there is no construction, or when the id resolves to a
    /// node that is not a field. SelectedSplit works the same way for split nodes.
    /// </summary>
    public FieldNode? SelectedField => SelectedNodeId is { } id
        ? Construction?.Find(id) as FieldNode : null;

    public SplitNode? SelectedSplit => SelectedNodeId is { } id
        ? Construction?.Find(id) as SplitNode : null;

    public bool IsFieldSelected => SelectedField is not null;

    public bool IsSplitSelected => SelectedSplit is not null;

    /// <summary>
    /// Also true when the id points at a node that is neither a field nor a split, or at no node at
    /// all.
    /// </summary>
    public bool IsNothingSelected => !IsFieldSelected && !IsSplitSelected;

    /// <summary>
    /// Filling of the selected field.
    /// </summary>
    [ObservableProperty] public partial FillOption? SelectedFill { get; set; }

    [ObservableProperty] public partial Option<HingeSide>? SelectedHinge { get; set; }

    [ObservableProperty] public partial Option<OpeningDirection>? SelectedDirection { get; set; }
    [ObservableProperty] public partial Option<SlideDirection>? SelectedSlideTo { get; set; }

    /// <summary>
    /// Holds the zero-based track index, while its label counts from 1, as built by Tracks.
    /// </summary>
    [ObservableProperty]
    public partial Option<int>? SelectedTrack { get; set; }

    [ObservableProperty] public partial bool HasKeyLock { get; set; }

    [ObservableProperty] public partial Option<string>? SelectedGlass { get; set; }

    /// <summary>
    /// A field counts as a pane when the construction finds a sash that owns it. Without a
    /// construction this is false.
    /// </summary>
    public bool IsPaneSelected => SelectedField is { } @field &&
        Construction?.FindSashOwner(@field.Id) is not null;

    /// <summary>
    /// A frame field is a selected field that no sash owns.
    /// </summary>
    public bool IsFrameFieldSelected => IsFieldSelected && !IsPaneSelected;
}
