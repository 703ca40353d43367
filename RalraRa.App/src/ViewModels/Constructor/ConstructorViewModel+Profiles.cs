/*
 * Derives the constructor's read-only state from the current construction in the edit history and
 * from its analysis, and holds the editable selections and text fields that the profile comboboxes
 * bind to. Construction, Geometry, DrawingOptions and the missing-profile texts are computed on
 * each read rather than stored. Analysis raises change notification for Geometry, and Errors for
 * HasErrors.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;
using RalraRa.Drawing;

namespace RalraRa.App.ViewModels.Constructor;

/// <summary>
/// Construction state, drawing options and the options offered by the profile comboboxes.
/// </summary>
public sealed partial class ConstructorViewModel
{
    // Sequential track numbers from the system profile, shown from 1 while the field counts its
    // track from 0. A profile without tracks still offers track 1.
    public IReadOnlyList<Option<int>> Tracks =>
        Enumerable.Range(0, Math.Max(1, Geometry?.Frame.Profile.TrackCount ?? 1))
            .Select(index => new Option<int>(index, $"{index + 1}"))
            .ToList();

    /// <summary>
    /// Starts empty, and only the class itself can replace the list.
    /// </summary>
    [ObservableProperty]
    public partial IReadOnlyList<TemplateItem> Templates { get; private set; } = [];

    /// <summary>
    /// Null while there is no history; otherwise it is the entry the history currently points at.
    /// </summary>
    public Construction? Construction => _history?.Current;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Geometry))]
    public partial ConstructionAnalysis? Analysis { get; private set; }

    public ConstructionGeometry? Geometry => Analysis?.Geometry;

    /// <summary>
    /// A missing catalog takes precedence: without a catalog the no-catalog text is shown even when
    /// geometry is also null. With a catalog but no geometry the cannot-draw text is shown, and
    /// null means there is nothing to report.
    /// </summary>
    public string? DrawingMessage => !HasCatalog
        ? Loc["Constructor_NoCatalog"]
        : Geometry is null ? Loc["Constructor_CannotDraw"] : null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasErrors))]
    public partial IReadOnlyList<ConstructionErrorItem> Errors { get; private set; } = [];

    /// <summary>
    /// An empty list means no errors.
    /// </summary>
    public bool HasErrors => Errors.Count > 0;

    [ObservableProperty]
    public partial ConstructionErrorItem? SelectedError { get; set; }

    [ObservableProperty]
    public partial bool IsOutsideView { get; set; }

    /// <summary>
    /// A new options object is built on every read, so it follows the current view toggle,
    /// selection and catalog. The colour stays null when the catalog has no matching colour, and
    /// the handle heights stay null when it has no matching system.
    /// </summary>
    public DrawingOptions DrawingOptions => new()
    {
        View = IsOutsideView ? DrawingView.Outside : DrawingView.Inside,
        SelectedNodeId = SelectedNodeId,
        ShowFieldNumbers = ShowFieldNumbers,
        ProfileColorHex = Catalog?.FindColor(Construction?.ColorCode)?.PreviewHex,
        HandleHeights = SystemProfile is { } system ? HandleHeightRule.For(system) : null
    };

    // Catalog profile system of the construction.
    private ProfileSystem? SystemProfile =>
        Catalog?.FindSystem(Construction?.SystemCode);

    /// <summary>
    /// Each of these three texts is the localized message for the role that ProfileRequirements
    /// reports as missing. It is null when the catalog has no system for the construction or when
    /// no role is missing.
    /// </summary>
    public string VerticalMissingText => MissingText(SystemProfile is { } system
        ? ProfileRequirements.MissingForSplit(system, SplitOrientation.Vertical) : null);

    public string HorizontalMissingText => MissingText(SystemProfile is { } system
        ? ProfileRequirements.MissingForSplit(system, SplitOrientation.Horizontal) : null);

    public string StulpMissingText => MissingText(SystemProfile is { } system
        ? ProfileRequirements.MissingForStulp(system) : null);

    /// <summary>
    /// A null role yields null. Any other role is formatted into the profile-missing message with
    /// its localized enum name.
    /// </summary>
    private string? MissingText(ProfileRole? role) => role switch
    {
        null => null,
        _ => Loc.Format("Validation_Construction_ProfileMissing", Loc.EnumText(role.Value))
    };

    [ObservableProperty]
    public partial Option<ConstructionType>? SelectedType { get; set; }

    [ObservableProperty]
    public partial Option<string>? SelectedSystem { get; set; }

    [ObservableProperty]
    public partial Option<string>? SelectedColor { get; set; }

    /// <summary>
    /// Raw text as typed, starting empty.
    /// </summary>
    [ObservableProperty]
    public partial string WidthText { get; set; } = "";

    [ObservableProperty]
    public partial string HeightText { get; set; } = "";

    [ObservableProperty]
    public partial bool HasThreshold { get; set; }

    /// <summary>
    /// False when there is no construction.
    /// </summary>
    public bool IsDoor => Construction?.Type == ConstructionType.Door;
}
