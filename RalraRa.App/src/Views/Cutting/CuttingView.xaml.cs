/*
 * Hosts the SkiaSharp canvas for the cutting view model's drawn group. It follows DataContext
 * changes to track DrawingInvalidated, sizes the canvas height from the bar count and repaints.
 * OnPaint passes rendering to CuttingBarRenderer with the shared options, scaled to pixels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SkiaSharp.Views.Desktop;
using RalraRa.App.ViewModels.Cutting;
using RalraRa.Drawing;

namespace RalraRa.App.Views.Cutting;

public partial class CuttingView : UserControl
{
    private static readonly CuttingDrawingOptions DrawOptions = new(1f, 30f, 12f, 110f, 8f);

    private CuttingViewModel? _vm;

    public CuttingView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Unsubscribing the previous view model keeps it from repainting this view.
        if (_vm is not null) _vm.DrawingInvalidated -= OnDrawingInvalidated;
        _vm = e.NewValue as CuttingViewModel;
        if (_vm is not null) _vm.DrawingInvalidated += OnDrawingInvalidated;
        // Called directly so that a new or removed DataContext resizes and repaints at once.
        OnDrawingInvalidated(this, EventArgs.Empty);
    }

    private void OnDrawingInvalidated(object? sender, EventArgs e)
    {
        // Высота холста — от числа хлыстов: многостолбцовый экран уходит в горизонтальный скролл.
        Canvas.Height = Math.Max(1, CuttingBarRenderer.Height(_vm?.DrawnGroup?.Bars.Count ?? 0, DrawOptions));
        Canvas.InvalidateVisual();
    }

    private void OnPaint(object? sender, SKPaintSurfaceEventArgs e)
    {
        // Before layout gives a width, the surface is only cleared white, which avoids dividing by
        // zero below.
        if (Canvas.ActualWidth <= 0)
        {
            e.Surface.Canvas.Clear(SkiaSharp.SKColors.White);
            return;
        }

        // Pixels per layout unit: for example, a 900-pixel surface on a 600-unit canvas gives 1.5.
        // The value replaces Scale in a copy of the options for this paint only.
        var scale = (float)(e.Info.Width / Canvas.ActualWidth);
        CuttingBarRenderer.Render(e.Surface.Canvas, e.Info.Width, _vm?.DrawnGroup,
            DrawOptions with { Scale = scale }, _vm?.HighlightedPiece ?? 0);
    }
}
