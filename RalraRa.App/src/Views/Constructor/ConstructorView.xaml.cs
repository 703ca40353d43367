/*
 * Draws a construction tree on a Skia surface and turns clicks and keys into view model actions.
 * The view model's DrawingInvalidated event triggers repaints. Each paint stores the returned
 * layout and the canvas-to-WPF pixel ratio, and the mouse handlers use both to map a click back to
 * a node id. A right click records whether it hit a split node, and the context-menu handler reads
 * that flag, so the two must run in that order. Preview key handling commits text boxes on Enter,
 * runs Ctrl+Z/Ctrl+Y, and removes the selected divider on Delete.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SkiaSharp.Views.Desktop;
using RalraRa.App.ViewModels.Constructor;
using RalraRa.Core.Constructions;
using RalraRa.Drawing;

namespace RalraRa.App.Views.Constructor;

/// <summary>
/// Интерактивное окно-конструктор: отрисовка дерева, выбор узлов кликом и горячие клавиши правки.
/// </summary>
public partial class ConstructorView : UserControl
{
    /// <summary>
    /// Replaced on each DataContext change, with the DrawingInvalidated subscription moved to the
    /// new model.
    /// </summary>
    private ConstructorViewModel? _viewModel;
    /// <summary>Последняя раскладка (для обратной проекции клика). Обновляется из <see cref="OnPaintSurface"/>.</summary>
    private ConstructionLayout? _layout;
    /// <summary>
    /// Canvas pixels per WPF unit, recomputed on every paint; a 300-unit-wide control backed by a
    /// 450-pixel canvas gives 1.5.
    /// </summary>
    private float _pixelScale = 1f;
    /// <summary>
    /// Written by the right-button handler and read when the context menu opens.
    /// </summary>
    private bool _rightClickSelectionIsAllowed;

    public ConstructorView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
        // A preview handler sees keys before child text boxes act on them.
        PreviewKeyDown += OnSurfacePreviewKeyDown;
    }

    // Отмена/возврат не выполняются, пока в текстовом поле есть несохранённый ввод.
    private void ExecuteUndoRedo(KeyEventArgs e)
    {
        // Returns without setting Handled, so the text box still gets the keystroke for its own
        // editing.
        if (_viewModel is null ||
            (e.OriginalSource is TextBox textBox &&
             textBox.GetBindingExpression(TextBox.TextProperty)?.IsDirty == true))
        {
            return;
        }

        // Only Z or Y reach this method, so any key other than Z means redo.
        var command = e.Key == Key.Z ? _viewModel.UndoCommand : _viewModel.RedoCommand;
        if (command.CanExecute(null))
        {
            command.Execute(null);
        }

        // The shortcut is consumed even when the command cannot run.
        e.Handled = true;
    }

    private void OnDataContextChanged(object? sender, DependencyPropertyChangedEventArgs e)
    {
        if (_viewModel is not null)
        {
            // Unsubscribing keeps the old model from repainting this view and holding a reference
            // to it.
            _viewModel.DrawingInvalidated -= OnDrawingInvalidated;
        }

        // A data context of another type yields null, and the surface then paints blank.
        _viewModel = e.NewValue as ConstructorViewModel;
        if (_viewModel is not null)
        {
            _viewModel.DrawingInvalidated += OnDrawingInvalidated;
        }

        Surface.InvalidateVisual();
    }

    private void OnDrawingInvalidated(object? sender, EventArgs e) => Surface.InvalidateVisual();

    private void OnPaintSurface(object? sender, SKPaintSurfaceEventArgs e)
    {
        var canvas = e.Surface.Canvas;
        var geometry = _viewModel?.Geometry;
        // Clearing the layout turns off hit testing until the next successful paint.
        if (_viewModel == null || geometry == null || Surface.ActualWidth <= 0)
        {
            canvas.Clear(SkiaSharp.SKColors.White);
            _layout = null;
            return;
        }

        // Пикселей холста на одну единицу WPF.
        _pixelScale = (float)(e.Info.Width / Surface.ActualWidth);

        // The with expression copies the options, so the view model's own options keep their
        // Scale.
        var options = _viewModel.DrawingOptions with { Scale = _pixelScale };

        _layout = ConstructionRenderer.Render(canvas, new SkiaSharp.SKSize(e.Info.Width, e.Info.Height), geometry, options);
    }

    private void OnCanvasMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (_viewModel is null || _layout is null)
        {
            return;
        }

        _viewModel.Select(HitTest(e));
        // Focusing the control itself lets a later Delete arrive with this view as OriginalSource.
        Keyboard.Focus(this);
    }

    private void OnCanvasRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        // The flag is reset first, so a miss or a non-split node leaves the menu suppressed.
        _rightClickSelectionIsAllowed = false;
        if (_viewModel is null ||
            HitTest(e) is not { } hitNodeId ||
            _viewModel.Construction?.Find(hitNodeId) is not SplitNode)
        {
            return;
        }

        _rightClickSelectionIsAllowed = true;
        _viewModel.Select(hitNodeId);
        Keyboard.Focus(this);
    }

    private void OnCanvasContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        // Контекстное меню открывается только после правого клика по разделению.
        e.Handled = !_rightClickSelectionIsAllowed;
    }

    private Guid? HitTest(MouseEventArgs e)
    {
        var point = e.GetPosition(Surface);
        // Converts WPF coordinates to canvas pixels; point (100, 40) at scale 1.5 becomes (150,
        // 60).
        var worldPoint = new SkiaSharp.SKPoint((float)point.X * _pixelScale, (float)point.Y * _pixelScale);
        // Null when nothing has been painted yet or no node lies under the point.
        return _layout?.HitTest(worldPoint);
    }

    // Enter в текстовом поле отправляет значение в ViewModel; Ctrl+Z/Ctrl+Y — отмена и возврат;
    // Delete на самом конструкторе удаляет выбранное разделение.
    private void OnSurfacePreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter && e.OriginalSource is TextBox textBox)
        {
            // Enter отправляет введённое значение в ViewModel, не снимая фокуса с поля.
            textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            // SelectAll убирает неопределённость: следующий ввод заменяет всё значение целиком.
            textBox.SelectAll();
            return;
        }

        // Requires exactly Control, so Ctrl+Shift+Z does not trigger undo or redo here.
        if (Keyboard.Modifiers == ModifierKeys.Control && e.Key is Key.Y or Key.Z)
        {
            ExecuteUndoRedo(e);
            return;
        }

        // The OriginalSource check keeps Delete inside a text box as text editing.
        if (e.Key == Key.Delete &&
            Keyboard.Modifiers == ModifierKeys.None &&
            ReferenceEquals(e.OriginalSource, this) &&
            _viewModel?.RemoveDividerCommand.CanExecute(null) == true)
        {
            _viewModel.RemoveDividerCommand.Execute(null);
            e.Handled = true;
        }
    }
}
