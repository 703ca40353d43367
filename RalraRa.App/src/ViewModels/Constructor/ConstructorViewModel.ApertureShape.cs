using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;

namespace RalraRa.App.ViewModels.Constructor;

/// <summary>
/// Window/door aperture that is not a plain rectangle: a trapezoid (roof slope
/// towards one side) or a triangle (gable, roof centred).
/// </summary>
public sealed partial class ConstructorViewModel
{
    [ObservableProperty]
    public partial IReadOnlyList<Option<ShapeKind>> ShapeKinds { get; private set; } = [];

    [ObservableProperty]
    public partial Option<ShapeKind>? SelectedShapeKind { get; set; }

    [ObservableProperty]
    public partial string ShapeLeftText { get; set; } = "0";

    [ObservableProperty]
    public partial string ShapeRightText { get; set; } = "0";

    [ObservableProperty]
    public partial string ShapeFlatText { get; set; } = "0";

    [ObservableProperty]
    public partial string ShapeRidgeText { get; set; } = "0";

    // Vision panels and curtain walls offer the shape editor only when they
    // already carry a shape.
    public bool IsShapeVisible =>
        Construction is { } construction &&
        (construction.Shape is not null ||
         construction.Type is not (ConstructionType.Vitrage or ConstructionType.CurtainWall));

    public bool IsTrapezoid => SelectedShapeKind?.Value == ShapeKind.Trapezoid;

    public bool IsGable => SelectedShapeKind?.Value == ShapeKind.Gable;

    // The trapezoid leans its roof towards one side, the gable towards both.
    public bool HasSideHeights => SelectedShapeKind?.Value
        is ShapeKind.Trapezoid or ShapeKind.Gable;

    /// <summary>
    /// Shared handler for the shape text boxes; allowZero lets fields such as a flat part accept
    /// zero while sizes must stay positive.
    /// </summary>
    private void ApplyShape(string text, Func<ShapeParameters, decimal, ShapeParameters> adjust,
        bool allowZero = false)
    {
        // Skips changes made while the view model itself writes the text boxes, so loading values
        // is not applied back as an edit.
        if (_suppressEdit)
        {
            return;
        }

        // Rejected input is not applied; RefreshProperties refreshes the bindings so the boxes show
        // the stored value again.
        if (!DecimalParser.TryParse(text, out var value) || value < 0 ||
            value == 0 && !allowZero)
        {
            RefreshProperties();
            return;
        }

        ApplyShape((_, current) => adjust(current, value));
    }

    private void ApplyShape(Func<Construction, ShapeParameters, ShapeParameters> change)
    {
        // Nothing is modified when there is no construction, the change yields null, or the result
        // equals the current parameters, so no empty history step is recorded.
        if (Construction is not { } construction ||
            change(construction, ShapeParameters.Of(construction)) is not { } shape ||
            shape == ShapeParameters.Of(construction))
        {
            RefreshProperties();
            return;
        }

        // Goes through Modify, so the shape change becomes one history step.
        Modify(c => ConstructionEditor.SetShape(c, shape.ToShape(c.WidthMm, c.HeightMm)));
    }
}
