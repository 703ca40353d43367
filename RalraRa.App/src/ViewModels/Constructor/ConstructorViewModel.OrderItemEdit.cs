using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SkiaSharp;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;
using RalraRa.Drawing;

namespace RalraRa.App.ViewModels.Constructor;

public sealed partial class ConstructorViewModel : PageViewModel
{
    /// <summary>
    /// Nepakabintų gaminio medžiagų pastaba (<see cref="MaterialPinning"/> pasiūlymas).
    /// </summary>
    public string? UnpinnedNotice
    {
        get
        {
            var request = _orderEdit;
            var construction = Construction;
            var catalog = Catalog;
            // Without an open order edit there is no notice, even if the construction has unpinned
            // materials.
            if (request == null || construction == null || catalog == null
                || PositionCheck.UnpinnedMaterials(request.Item).IsEmpty)
            {
                return null;
            }

            // Siūlomi pinai pirmiausia, o jei jų nėra — pastaba apie likusius
            // nepakabintus, kurių pasiūlyti nebegalima.
            var proposed = MaterialPinning.Propose(construction, catalog);
            // A pin proposal takes priority; the stale notice appears only when nothing can be
            // proposed but unpinned materials remain.
            if (proposed.Count > 0)
            {
                return Loc.Format("Constructor_UnpinnedWillPin", Loc.PinsText(proposed));
            }

            return MaterialPinning.Unpinned(construction).IsEmpty
                ? null
                : Loc["Constructor_UnpinnedCannotPin"];
        }
    }

    public bool HasUnpinnedNotice => UnpinnedNotice != null;

    private void NotifyUnpinned()
    {
        OnPropertyChanged(nameof(UnpinnedNotice));
        OnPropertyChanged(nameof(HasUnpinnedNotice));
    }

    /// <summary>
    /// Dabartinės armatūros skirtumai (<see cref="ReinforcementPins.Differences"/>).
    /// </summary>
    public string? ReinforcementNotice
    {
        get
        {
            var construction = Construction;
            var catalog = Catalog;
            var differences = construction != null && catalog != null
                ? ReinforcementPins.Differences(construction, catalog)
                : null;
            return differences is { Count: > 0 }
                ? string.Join(Loc["PositionTable.Separator"], differences.Select(
                    d => Loc.Format("Constructor_ReinforcementDiffers", d.Profile, d.Pinned, d.Required)))
                : null;
        }
    }

    public bool HasReinforcementNotice => ReinforcementNotice != null;

    private void NotifyReinforcement()
    {
        OnPropertyChanged(nameof(ReinforcementNotice));
        OnPropertyChanged(nameof(HasReinforcementNotice));
    }

    [RelayCommand]
    private void AdoptReinforcement()
    {
        var construction = Construction;
        var catalog = Catalog;
        if (construction == null || catalog == null)
        {
            return;
        }

        // Differences are recomputed at the moment of adoption rather than taken from the shown
        // notice, so the latest catalog state is applied.
        var selections = ReinforcementPins.Differences(construction, catalog);
        Modify(c =>
        {
            foreach (var (profile, _, required) in selections)
                ReinforcementPins.Set(c, profile, required);
        });
    }

    /// <summary>Paima užsakymo poziciją redagavimui.</summary>
    public void BeginOrderItemEdit(OrderItemEditRequest request)
    {
        var reopened = request.Item.ReadConstruction();
        // Only the first edit keeps a backup; starting another edit over an open one keeps the
        // construction from before any order edit, so cancelling returns there.
        if (_orderEdit == null)
        {
            _orderEditBackup = Construction?.DeepClone();
        }
        _orderEdit = request;
        _orderEditReference = reopened;
        ApplyOrderEditChrome();
    }

    /// <summary>Vėl sukuria istoriją nuo redaguojamos pozicijos pradinės konstrukcijos.</summary>
    private void ResetHistoryToOrderEditReference()
    {
        var reference = _orderEditReference;
        if (reference == null || !HasCatalog)
        {
            return;
        }

        // The reference is consumed once here, so a second call does nothing until another edit
        // begins.
        _orderEditReference = null;
        SelectedNodeId = null;
        if (_history == null)
        {
            _history = new ConstructionHistory(reference, ConstructionHistory.DefaultCapacity);
            _history.Changed += OnHistoryChanged;
            return;
        }
        _history.Reset(reference);
    }

    /// <summary>Grąžina atsisakyto redagavimo pradinę konstrukciją.</summary>
    private void RestoreOrderEditBackup()
    {
        _orderEdit = null;
        var backup = _orderEditBackup;
        if (backup != null && _history != null)
        {
            SelectedNodeId = null;
            _history.Reset(backup);
        }
        _orderEditBackup = null;
        ApplyOrderEditChrome();
    }

    private void ApplyOrderEditChrome()
    {
        OnPropertyChanged(nameof(OrderEditNotice));
        OnPropertyChanged(nameof(HasOrderEdit));
        OnPropertyChanged(nameof(ApplyToOrderLabel));
        // The view shows the banner and the order buttons by these three.
        OnPropertyChanged(nameof(IsEditingOrderItem));
        OnPropertyChanged(nameof(IsNotEditingOrderItem));
        OnPropertyChanged(nameof(OrderItemBannerText));
        NotifyUnpinned();
    }

    [RelayCommand]
    private async Task SaveToOrder()
    {
        var request = _orderEdit;
        if (request == null)
        {
            return;
        }

        try
        {
            // Saving ends the edit only when it succeeds; on failure the request stays open so the
            // user can retry or cancel.
            await SaveEditAsync();
        }
        catch (Exception ex)
        {
            // The failure is shown rather than rethrown, so the command itself never faults.
            _dialogs.ShowError(ex.Message);
        }
    }

    [RelayCommand]
    private async Task CancelOrderEdit()
    {
        var request = _orderEdit;
        if (request == null)
        {
            return;
        }

        if (!_dialogs.Confirm(Loc["Constructor.OrderEdit.CancelBody"]))
        {
            return;
        }

        // Restore runs before the history reset: it clears the edit and, given a backup and an
        // existing _history, resets _history to that backup; the reset then replaces it with the
        // reopened reference if one is still pending.
        RestoreOrderEditBackup();
        ResetHistoryToOrderEditReference();
        // The edit was opened from the order, so cancelling returns there.
        await _navigator.OpenOrderAsync(request.OrderId);
    }

    private byte[]? ExportThumbnailPng()
    {
        var geometry = Geometry;
        if (geometry == null)
        {
            return null;
        }

        // Sizes below 1 are raised to 1 so the aspect ratio never divides by zero.
        var w = (double)Math.Max(1m, geometry.Frame.Outer.Width);
        var h = (double)Math.Max(1m, geometry.Frame.Outer.Height);
        var maxSide = 240;
        // The longer side becomes 240 px and the shorter keeps the ratio, at least 60 px; for
        // example 1200 × 600 gives 240 × 120, while 3000 × 500 gives 240 × 60 instead of 40.
        var (pixelWidth, pixelHeight) = w >= h
            ? (maxSide, Math.Max(60, (int)(maxSide * h / w)))
            : (Math.Max(60, (int)(maxSide * w / h)), maxSide);
        // The preview is always an elevation without dimensions or field numbers, whatever the
        // current drawing options are.
        var options = DrawingOptions with { View = DrawingView.Inside, ShowDimensions = false, ShowFieldNumbers = false };
        return ConstructionImageExporter.ExportPng(geometry, options, pixelWidth, pixelHeight);
    }
}
