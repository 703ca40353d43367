using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Data.Services;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>The details of one order, with its terms, lines and payments.</summary>
public sealed partial class OrderDetailViewModel : ObservableObject
{
    /// <summary>Reload the order, its payments and the customers from the database, keeping the selected line.</summary>
    [RelayCommand]
    private async Task RefreshAsync(int? selectItemNumber)
    {
        // The line number is taken before the reload, since the reload replaces the order and its
        // lines; an explicit number wins over the current selection.
        int? selected = selectItemNumber ?? SelectedItem?.Item.Position;
        Order? reloaded = await services.Orders.GetAsync(Order.Id);
        // A null result keeps the order already shown rather than clearing the screen.
        if (reloaded is not null)
            Order = reloaded;

        await LoadCustomersAsync();
        // Payments change beside the order (added, voided, deleted), so they are read again too.
        await ReloadPaymentsAsync();
        RestoreSelection(selected);
    }

    /// <summary>Open the selected line's construction in the editor.</summary>
    [RelayCommand]
    private async Task OpenInConstructorAsync()
    {
        OrderItem? item = SelectedItem?.Item;
        if (item is null)
            return;

        try
        {
            item.ReadConstruction();
        }
        catch (ConstructionFormatException error)
        {
            services.Dialogs.ShowError(Loc.Format(Keys.LineShapeNotOpened, error.Message));
            return;
        }

        await services.Navigator.EditOrderItemAsync(new OrderItemEditRequest(Order.Id, Order.Number, item));
    }

    /// <summary>Commit a change to the order, one at a time, and reload the order if it was locked.</summary>
    private async Task Mutate(Func<Task> action)
    {
        // Changes wait their turn here, so two commits never save the order at the same time.
        await gate.WaitAsync();
        IsBusy = true;
        try
        {
            try
            {
                await action();
            }
            catch (OrderLockedException)
            {
                services.Dialogs.ShowError(Loc[Keys.OrderBusy]);
                // After a lock the order is reloaded, so the screen shows the stored state instead
                // of the rejected change.
                await RefreshAsync(null);
            }
        }
        finally
        {
            IsBusy = false;
            gate.Release();
        }
    }

    /// <summary>Save the order, show what failed validation, and reload it.</summary>
    private async Task SaveAsync(int? selectItemNumber)
    {
        IReadOnlyList<ValidationError> errors = await services.Orders.SaveAsync(Order);
        ShowErrors(errors);
        await RefreshAsync(selectItemNumber);
    }

    /// <summary>Write the typed fields back to the order and save it.</summary>
    /// <remarks>A currency change first lets the pending input settle.</remarks>
    private async Task CommitFieldsAsync()
    {
        // A new currency lets queued input at background priority run first, so the fields below
        // are read after it settles.
        if (IsEditable && SelectedCurrency is not null && SelectedCurrency.Value != Order.Currency)
            await Dispatcher.Yield(DispatcherPriority.Background);

        loadVersion--;
        Order.Note = Note;
        // Terms longer than 4000 characters are cut to their first 4000.
        Order.QuoteTerms = QuoteTerms.Length > 4000 ? QuoteTerms.Substring(0, 4000) : QuoteTerms;
        // Only an editable order takes new markup, discount, date, customer or currency; note and
        // terms are always written.
        if (Order.IsEditable)
        {
            savedTerms = OrderTermsInput.Read(MarkupText, SelectedDiscountKind?.Value, DiscountText, Order.Terms);
            Order.MarkupPercent = savedTerms.Terms.MarkupPercent;
            Order.DiscountKind = savedTerms.Terms.DiscountKind;
            Order.DiscountValue = savedTerms.Terms.DiscountValue;
            Order.Date = DateOnly.FromDateTime(Date ?? DateTime.Today);
            // No customer chosen keeps the order's present customer.
            Order.CustomerId = SelectedCustomer?.Value ?? Order.CustomerId;
            // Totals are worked out before the currency changes, so the change starts from current
            // figures.
            UpdateTotals();
            ChangeCurrency(SelectedCurrency?.Value ?? Order.Currency);
        }

        await SaveAsync(null);
    }

    /// <summary>Add or update a payment, asking first when it overdraws or overpays the order.</summary>
    private async Task<bool> SavePaymentAsync(PaymentEditorViewModel editor)
    {
        PaymentInput input = editor.CreateInput();
        OrderPayment payment = new() { Id = editor.Existing?.Id ?? 0 };
        payment.Apply(input, Order.Currency);
        PaymentBalance before = Balance();
        // The balance is worked out as if this payment were already saved, replacing the one with
        // the same id.
        PaymentBalance after = PaymentBalance.After(Order, payments, payment);

        // A refund that would leave the paid amount below zero needs confirming.
        if (payment.IsRefund && after.Paid < 0m
            && !services.Dialogs.Confirm(Loc.Format("Payment_RefundExceedsAsk", OrderFormat.Money(Loc, before.Paid, Order.Currency))))
            return false;

        // An overpayment is asked about only when it makes the remaining amount more negative than
        // before, and never on a cancelled order.
        if (!payment.IsRefund && after.Remaining < 0m && after.Remaining < before.Remaining
            && Order.Status != OrderStatus.Cancelled
            && !services.Dialogs.Confirm(Loc.Format(
                "Payment_OverpaidAsk",
                OrderFormat.Money(Loc, -after.Remaining, Order.Currency),
                OrderFormat.Money(Loc, after.Due, Order.Currency))))
            return false;

        OrderPayment? existing = editor.Existing;
        PaymentResult result = existing is not null
            ? await services.Payments.UpdateAsync(existing.Id, input)
            : await services.Payments.AddAsync(Order.Id, input);
        ShowErrors(result.Errors);
        return result.Succeeded;
    }
}
