/*
 * Handles the operator's actions on an open order: reloading pricing data, offering a snapshot
 * update, changing the order's status, exporting a PDF and moving lines. Most actions gather data
 * through `services`, build a localized prompt from `jg.ti` texts joined by `jg.ti.cB()`, and
 * continue only if `services.Dialogs` confirms. They then call the order, snapshot or PDF service
 * and refresh or save. `ConfigureAwait(true)` resumes each step on the captured context, so
 * view-model state is changed there.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App.Services;
using RalraRa.Core.Common;
using RalraRa.Core.Orders;
using RalraRa.Core.Snapshots;
using RalraRa.Data.Services;
using RalraRa.Reports.Orders;

namespace RalraRa.App.ViewModels.Orders;

public sealed partial class OrderDetailViewModel : ObservableObject
{
    // ---- pricing catalog ----
    [RelayCommand]
    private async Task RefreshPricingAsync()
    {
        // The field is reassigned before `RefreshAsync` runs.
        pricingData = await LoadPricingAsync(services).ConfigureAwait(true);
        await RefreshAsync(null).ConfigureAwait(true);
    }

    // Offers to bring the saved snapshot up to date, naming what changed since it was taken.
    private async Task UpdateSnapshotAsync()
    {
        SnapshotUpdate update = await services.Snapshots.PrepareUpdateAsync(Order.Id).ConfigureAwait(true);
        // A first snapshot gets a text with only the order number. Otherwise the listed changes
        // are formatted in `Loc.Culture`.
        string prompt = update.IsFirst
            ? Loc.Format(jg.ti.gF(), Order.Number)
            : Loc.Format(jg.ti.ge(), Order.Number, CalculationChangeText.List(update.Changes, Loc.Culture));
        // A cut update's warning takes precedence, so at most one warning is put in front of the
        // prompt.
        if (update.IsCut)
            prompt = Loc[jg.ti.gf()] + jg.ti.cB() + prompt;
        else if (Order.Status == OrderStatus.InProduction)
            prompt = Loc[jg.ti.gG()] + jg.ti.cB() + prompt;
        await ApplyUpdateAsync(update, prompt).ConfigureAwait(true);
    }

    // Moves the order to the action's status once the operator has confirmed
    // what the move implies (frozen pins, calculation changes, warnings).
    private async Task RunStatusActionAsync(StatusAction action)
    {
        if (!EnsureTermsValid())
            return;

        OrderStatus current = Order.Status;
        // The checks run in order: freezing, then unfreezing, then completion. A null format means
        // no base prompt, but later sections can still create one, starting with the separator.
        string? format = OrderStatusRules.Freezes(current, action.Target) ? jg.ti.Jh()
            : OrderStatusRules.Unfreezes(current, action.Target) ? jg.ti.JH()
            : action.Target == OrderStatus.Completed ? jg.ti.Jg()
            : null;
        // Pins are looked up only when the move freezes. This same list is passed to
        // `ChangeStatusAsync`.
        IReadOnlyList<PositionPins> pins = OrderStatusRules.Freezes(current, action.Target)
            ? await services.Orders.FindPinsAsync(Order.Id).ConfigureAwait(true)
            : Array.Empty<PositionPins>();
        string? prompt = format is null ? null : Loc.Format(format, Order.Number);

        IReadOnlyList<CalculationChange>? changes = null;
        // Changes are compared only when the move unfreezes. `changed` stays true only if the
        // comparison returns at least one change; a null result counts as none.
        bool changed = OrderStatusRules.Unfreezes(current, action.Target);
        if (changed)
        {
            changes = await services.Snapshots.CompareWithCurrentAsync(Order.Id).ConfigureAwait(true);
            changed = changes is { Count: > 0 };
        }
        if (changed)
            prompt = prompt + jg.ti.cB() + Loc.Format(jg.ti.JI(), CalculationChangeText.List(changes!, Loc.Culture));
        // This section is added only if at least one position has pins.
        if (pins.Any(p => p.Pins.Count > 0))
            prompt = prompt + jg.ti.cB() + Loc.Format(jg.ti.Ji(), DescribePins(pins));
        if (action.Target == OrderStatus.Completed && PaymentNotice() is { } outstanding)
            prompt = prompt + jg.ti.cB() + outstanding;
        if (OrderStatusRules.Freezes(current, action.Target) && CurrencyError() is { } freeze)
            prompt = prompt + jg.ti.cB() + freeze;
        // With no prompt, the status changes without asking. Declining leaves the order untouched.
        if (prompt is not null && !services.Dialogs.Confirm(prompt))
            return;

        IReadOnlyList<ValidationError> errors = await services.Orders.ChangeStatusAsync(Order.Id, action.Target, pins).ConfigureAwait(true);
        // Errors are shown, and the view refreshes whether or not the change succeeded.
        ShowErrors(errors);
        await RefreshAsync(null).ConfigureAwait(true);
    }

    // ---- PDF ----
    // Exports the order as the chosen document once every gate lets it through.
    private async Task ExportAsync(bool draft, Func<bool>? gate, string titleFormat, PdfExportService.Generator generator)
    {
        // Drafts are refused when `Order.IsEmpty`; other documents need at least one item.
        if (draft ? Order.IsEmpty : Order.Items.Count == 0)
        {
            services.Dialogs.ShowError(Loc[jg.ti.JJ()]);
            return;
        }
        // `||` stops at the first failing check, so later dialogs never appear. The terms and
        // extras checks apply only to drafts.
        if (!services.Gate.EnsureCanExport() || (draft && !EnsureTermsValid()) || !ConfirmPositionChecks() || (draft && !ConfirmIncompleteExtras()) || (gate is not null && !gate()))
            return;
        await services.Pdf.ExportAsync(Order.Number, Loc.Format(titleFormat, Order.Number), DocumentLanguage, Order.Number, Order.Date, generator).ConfigureAwait(true);
    }

    // ---- items ----
    // Move a line one step up (-1) or down (+1).
    private async Task MoveItemAsync(OrderItem item, int step)
    {
        // Saves only when `MoveItem` returns true, passing the item's `Position` as read after the
        // move.
        if (Order.MoveItem(item, step))
            await SaveAsync(item.Position).ConfigureAwait(true);
    }
}
