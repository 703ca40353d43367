/*
 * Implements the order detail view's editing actions: recording payments, completing snapshots,
 * changing order items and extras, exporting the order workbook and pinning items. Most actions
 * first open an editor or confirmation through services.Dialogs and return without changes when it
 * is declined. Accepted edits change the in-memory Order and are then persisted through SaveAsync,
 * while payment, snapshot and pin flows reload the view through RefreshAsync.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.Core.Common;
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Core.Snapshots;
using RalraRa.Data.Services;
using RalraRa.Reports.Orders;

namespace RalraRa.App.ViewModels.Orders;

public sealed partial class OrderDetailViewModel : ObservableObject
{
    public async Task AddAdvancePaymentAsync()
    {
        var balance = Balance();
        var missingAdvance = balance.ExpectedAdvance(Percent()) - balance.AdvancePaid;
        // A full advance is suggested only when the order isn't completed, no advance payment
        // exists yet, some advance is still missing and the percent is below 100; for example, an
        // expected advance of 300 with 100 paid suggests 200.
        var suggestFullAdvance = Order.Status != OrderStatus.Completed && !this.payments.Any(p => p.IsAdvance) && missingAdvance > 0 && Percent() < 100;
        // For a cancelled order the default is a refund of everything paid, as a negative amount;
        // otherwise the missing advance or the remaining balance, and no default when nothing is
        // owed.
        decimal? initialAmount = Order.Status == OrderStatus.Cancelled
            ? balance.Paid > 0 ? -balance.Paid : (decimal?)null
            : suggestFullAdvance ? missingAdvance : balance.Remaining > 0 ? balance.Remaining : (decimal?)null;
        var editor = new PaymentEditorViewModel(Loc, Order, null, pricingData.Rates, initialAmount, suggestFullAdvance);
        // The editor saves through SavePaymentAsync, and the view is reloaded only when ShowEditor
        // reports the dialog as accepted.
        editor.SetSaveHandler(() => SavePaymentAsync(editor));
        if (!services.Dialogs.ShowEditor(editor))
            return;
        await RefreshAsync(null);
    }

    public async Task CompleteSnapshotAsync()
    {
        var update = await services.Snapshots.PrepareCompletionAsync(Order.Id);

        // Distinct keeps a position that has several changes from repeating in the question, so
        // changes at positions 2, 2 and 5 are listed as "2, 5".
        var changedPositions = string.Join(", ", update.Changes.Select(c => c.Position).Distinct());
        await ApplyUpdateAsync(update, Loc.Format("Order_SnapshotIncompleteQuestion", Order.Number, changedPositions));
    }

    public async Task EditItemAsync(OrderItem item)
    {
        var editor = new OrderItemEditorViewModel(Loc, item, Order.Currency, (price, quantity) => ItemPreview(item, price, quantity));
        // The dialog's save step always succeeds; the item is changed only after acceptance,
        // through ApplyTo, so a cancelled dialog leaves it untouched.
        editor.SetSaveHandler(() => Task.FromResult(true));
        if (!services.Dialogs.ShowEditor(editor))
            return;
        editor.ApplyTo(item);
        await SaveAsync(null);
    }

    public async Task DeleteItemAsync(OrderItem item)
    {
        var message = Loc.Format("Confirm_Delete", $"{item.Position}. {item.Name}");
        // When the item has extras, their names are added to the confirmation so the user sees
        // them before agreeing.
        if (item.Extras.Count > 0)
            message += $"\n{Loc.Format("Order_DeleteWithExtras", string.Join(", ", item.OrderedExtras.Select(e => e.Name)))}";
        if (!services.Dialogs.Confirm(message))
            return;
        Order.RemoveItem(item);
        await SaveAsync(null);
    }

    public async Task DuplicateItemAsync(OrderItem item)
    {
        var copy = Order.DuplicateItem(item);
        // The duplicate's position goes to SaveAsync, whereas the other edits here pass null.
        await SaveAsync(copy.Position);
    }

    public async Task EditExtraAsync(OrderExtra? extra, OrderItem? item)
    {
        var editor = BuildExtraEditor(extra, item);
        if (!services.Dialogs.ShowEditor(editor))
            return;
        var line = editor.CreateLine();
        // An existing extra with the same owner is edited in place and keeps its position number.
        if (extra is not null && ReferenceEquals(editor.Owner, item))
        {
            line.Position = extra.Position;
            extra.CopyFrom(line);
        }
        else
        {
            (item?.Extras ?? Order.Extras).Remove(extra!);
            var target = editor.Owner?.Extras ?? Order.Extras;
            line.Position = target.Count + 1;
            target.Add(line);
        }
        await SaveAsync(null);
    }

    public async Task DeleteExtraAsync(OrderExtra extra, OrderItem? item)
    {
        if (!services.Dialogs.Confirm(Loc.Format("Confirm_Delete", extra.Name)))
            return;
        (item?.Extras ?? Order.Extras).Remove(extra);
        await SaveAsync(null);
    }

    [RelayCommand]
    public async Task GeneratePdfAsync()
    {
        // The checks short-circuit in order, so the first failing one stops the export before any
        // file is chosen.
        if (!services.Gate.EnsureCanExport() || !EnsureTermsValid() || !ConfirmPositionChecks() || !ConfirmIncompleteExtras())
            return;
        var path = services.Dialogs.PickSaveFile(Loc["Excel_FileFilter"], $"{Order.Number}.xlsx", null);
        if (path is null) return;
        try
        {
            // The stream is disposed before the success message, so the file is completely written
            // when it is reported; only IO and access errors are caught below.
            await using (var stream = File.Create(path))
            {
                OrderWorkbook.Write(stream, Order, Order.CalculateTotals(pricingData.Vat), pricingData.Settings.Name, Loc.Culture, services.Licence.Current.IsTrial());
            }
            services.Dialogs.ShowInfo(Loc.Format("Excel_ExportDone", path));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            services.Dialogs.ShowError(Loc.Format("Error_FileWrite", ex.Message));
        }
    }

    async Task PinItemsAsync()
    {
        var pins = await services.Orders.FindPinsAsync(Order.Id);
        // When no pin has zero reasons, including when there are no pins, pricing data is reloaded
        // and the view refreshed without asking the user.
        if (!pins.Any(p => p.Reasons.Count == 0))
        {
            pricingData = await LoadPricingAsync(services);
            await RefreshAsync(null);
            return;
        }
        var message = Loc.Format("Order_PinQuestion", Order.Number, DescribePins(pins));
        var invalid = pins.Where(p => p.Reasons.Count > 0).Select(PinFailureLine).ToList();
        if (invalid.Count > 0)
            message += "\n" + Loc.Format("Order_PinSkipped", string.Join(", ", invalid));
        if (!services.Dialogs.Confirm(message))
            return;
        // Every found pin is passed along, including those listed as skipped, and any returned
        // errors are shown before the refresh.
        var errors = await services.Orders.PinLockedAsync(Order.Id, pins);
        ShowErrors(errors);
        await RefreshAsync(null);
    }
}
