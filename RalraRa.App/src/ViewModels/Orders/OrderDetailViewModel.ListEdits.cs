/*
 * Handles edits to an order's item extras and payments, plus small predicate factories used to
 * find matching rows and items. Extras are added or moved in memory, on either an owning item's
 * list or the order-level list, and then persisted through SaveAsync. Each payment change is first
 * checked by PaymentRules; if it reports errors they are shown and the change stops. Otherwise an
 * editor dialog opens whose save handler makes the service call, and the order is refreshed once
 * the dialog is accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.Core.Common;
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Core.Pricing;

namespace RalraRa.App.ViewModels.Orders;

public sealed partial class OrderDetailViewModel : ObservableObject
{
    /// <summary>
    /// Runs the action on the first order item matching the predicate; if no item matches, nothing
    /// runs.
    /// </summary>
    private async Task RunOnItemAsync(Func<OrderItem, bool> match, Func<OrderItem, Task> action)
    {
        OrderItem? item = Enumerable.FirstOrDefault(this.Order.Items, match);
        if (item == null)
            return;
        await action(item);
    }

    private static Func<OrderItemRow, bool> IsAtPosition(int? position)
    {
        return row => row.Item.Position == position;
    }

    /// <summary>
    /// A position qualifies only when it is a key in the unpinned map and PositionCheck finds no
    /// reasons against the item for the current catalog.
    /// </summary>
    private Func<OrderItem, bool> CanRestorePosition(Dictionary<int, UnpinnedPosition> unpinned)
    {
        return item => unpinned.ContainsKey(item.Position)
            && PositionCheck.Reasons(item, this.catalog).Count == 0;
    }

    private StatusAction CreateStatusAction(OrderStatus status)
    {
        return new StatusAction(status, this.Loc.Format(Keys.ChangeStatusTo, this.Loc.EnumText(status)));
    }

    private static Func<OrderExtraRow, bool> IsExtra(int? extraId)
    {
        return row => row.Line.Id == extraId;
    }

    /// <summary>
    /// The index picks the profit line, so profit.Items must line up one-to-one with the sequence
    /// being filtered.
    /// </summary>
    private static Func<OrderItem, int, bool> IsLoss(OrderProfit profit)
    {
        return (item, index) => profit.Items[index].IsLoss;
    }

    private static Func<OrderExtra, (OrderExtra, OrderItem)> WithOwner(OrderItem owner)
    {
        return extra => (extra, owner);
    }

    private async Task AddExtraAsync(int? itemId)
    {
        // The owner is the item with the given id, or null when none matches.
        OrderExtraEditorViewModel editor = this.BuildExtraEditor(
            null,
            Enumerable.FirstOrDefault(this.Order.Items, item => item.Id == itemId));
        if (!this.services.Dialogs.ShowEditor(editor))
            return;

        OrderExtra orderExtra = editor.CreateLine();
        // The new extra joins the owning item's list when the editor has an owner, else the
        // order-level list; its position is Count + 1, so a list of two extras gives the new one
        // position 3.
        List<OrderExtra> orderExtraList = editor.Owner?.Extras ?? this.Order.Extras;
        orderExtra.Position = orderExtraList.Count + 1;
        orderExtraList.Add(orderExtra);
        await this.SaveAsync(null);
    }

    private async Task MoveExtraAsync(int? extraId, int delta)
    {
        Func<OrderExtra, OrderItem?, Task> move = async (extra, owner) =>
        {
            if (!OrderExtra.Move(owner?.Extras ?? this.Order.Extras, extra, delta))
                return;
            await this.SaveAsync(null);
        };

        // ToList takes all matches first, so moves and saves don't run while ExtraIndex is still
        // being enumerated; a save happens only when Move reports a change.
        foreach ((OrderExtra extra, OrderItem? owner) in this.ExtraIndex().Where(l => l.Extra.Id == extraId).ToList())
            await move(extra, owner);
    }

    private Option<Currency>? FindCurrency(Currency code)
    {
        return this.Currencies.FirstOrDefault(x => x.Value == code);
    }

    private static Func<PaymentRow, bool> IsPayment(int? paymentId)
    {
        return row => row.Payment.Id == paymentId;
    }

    private async Task AddPaymentAsync()
    {
        // Adding is refused while the terms have an error or writing is not allowed.
        if (this.TermsError.Length > 0 || !this.services.Gate.CanWrite)
            return;
        PaymentEditorViewModel editor = new PaymentEditorViewModel(
            this.Loc,
            this.Order,
            null,
            this.pricingData.Rates);
        // The save handler is set before the dialog opens, so saving happens inside the dialog;
        // the order is refreshed only when the dialog returns true.
        editor.SetSaveHandler(() => this.SavePaymentAsync(editor));
        if (!this.services.Dialogs.ShowEditor(editor))
            return;
        await this.RefreshAsync(null);
    }

    private async Task EditPayAsync(PaymentRow row)
    {
        IReadOnlyList<ValidationError> validationErrorList = PaymentRules.CanChange(row.Payment);
        // A null error list is treated the same as an empty one.
        if (validationErrorList != null && validationErrorList.Count > 0)
        {
            this.ShowErrors(validationErrorList);
        }
        else
        {
            PaymentEditorViewModel editor = new PaymentEditorViewModel(
                this.Loc,
                this.Order,
                row.Payment,
                this.pricingData.Rates,
                null,
                false);
            editor.SetSaveHandler(() => this.SavePaymentAsync(editor));
            if (!this.services.Dialogs.ShowEditor(editor))
                return;
            await this.RefreshAsync(null);
        }
    }

    private async Task DeletePayAsync(PaymentRow row)
    {
        IReadOnlyList<ValidationError> validationErrorList = PaymentRules.CanDelete(row.Payment);
        if (validationErrorList != null && validationErrorList.Count > 0)
        {
            this.ShowErrors(validationErrorList);
        }
        else
        {
            if (!this.services.Dialogs.Confirm(
                this.Loc.Format(Keys.ConfirmDeletePayment, row.NumberText, row.DateText, row.AmountText)))
            {
                return;
            }

            // Any errors from the delete are shown, but the order is refreshed either way.
            this.ShowErrors(await this.services.Payments.DeleteAsync(row.Payment.Id));
            await this.RefreshAsync(null);
        }
    }

    private async Task VoidPayAsync(PaymentRow row)
    {
        IReadOnlyList<ValidationError> validationErrorList = PaymentRules.CanVoid(row.Payment, Keys.CannotVoidPayment);
        if (validationErrorList != null && validationErrorList.Count > 0)
        {
            this.ShowErrors(validationErrorList);
        }
        else
        {
            PaymentVoidViewModel editor = new PaymentVoidViewModel(
                this.Loc,
                this.Loc.Format(Keys.ConfirmVoidPayment, row.NumberText, row.DateText, row.AmountText));
            editor.SetSaveHandler(() => this.VoidPaymentAsync(row, editor));
            if (!this.services.Dialogs.ShowEditor(editor))
                return;
            await this.RefreshAsync(null);
        }
    }

    /// <summary>
    /// The return value tells the void dialog whether saving succeeded: true only when the service
    /// returned no errors.
    /// </summary>
    private async Task<bool> VoidPaymentAsync(PaymentRow row, PaymentVoidViewModel editor)
    {
        IReadOnlyList<ValidationError> validationErrorList =
            await this.services.Payments.VoidAsync(row.Payment.Id, editor.Reason);
        this.ShowErrors(validationErrorList);
        return validationErrorList.Count == 0;
    }
}
