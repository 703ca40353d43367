/*
 * Builds and refreshes an order's detail view model. LoadAsync fetches the order first and then
 * its pricing data, customers, payments and default advance percent, returning null without
 * further loading when the order doesn't exist. Later operations reload payments, apply snapshot
 * updates after confirmation, and export payment receipts to PDF, refreshing the view once state
 * changes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using RalraRa.App.Services;
using RalraRa.App.ViewModels;
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Data;
using RalraRa.Data.Services;
using RalraRa.Localization;
using RalraRa.Reports.Pdf.Payments;

namespace RalraRa.App.ViewModels.Orders;

public sealed partial class OrderDetailViewModel : ObservableObject
{
    public static async Task<OrderDetailViewModel> LoadAsync(OrderServices services, OrdersViewModel orders, int orderId)
    {
        var order = await services.Orders.GetAsync(orderId);
        if (order is null)
            return null;

        var pricingData = await LoadPricingAsync(services);
        var customers = await services.Customers.ListAsync();
        var payments = await services.Payments.ListAsync(orderId);
        var advancePercent = await services.Payments.DefaultAdvancePercentAsync();

        return new OrderDetailViewModel(services, orders, order, pricingData, customers, payments, advancePercent);
    }

    private static async Task<PricingData> LoadPricingAsync(OrderServices services)
    {
        // A fresh context is created per load and disposed when loading ends, so pricing never
        // reuses a long-lived context.
        await using var db = await services.Db.CreateDbContextAsync();
        return await PricingData.LoadAsync(db);
    }

    private async Task ReloadPaymentsAsync()
    {
        payments = await services.Payments.ListAsync(Order.Id);
        advancePercent = await services.Payments.DefaultAdvancePercentAsync();
    }

    [RelayCommand]
    private async Task CloseAsync()
    {
        // Acquiring and immediately releasing the gate waits for any operation currently holding
        // it before the detail closes.
        await gate.WaitAsync();
        gate.Release();
        await orders.CloseDetailAsync();
    }

    private async Task ApplyUpdateAsync(SnapshotUpdate update, string confirmMessage)
    {
        // Validation errors stop the update before the user is asked to confirm.
        if (update.Errors.Count > 0)
        {
            ShowErrors(update.Errors);
            return;
        }

        if (!services.Dialogs.Confirm(confirmMessage))
            return;

        var errors = await services.Snapshots.ApplyAsync(update);
        ShowErrors(errors);
        // Pricing and the page are reloaded even when applying reported errors, so the view shows
        // whatever state the apply left.
        pricingData = await LoadPricingAsync(services);
        await RefreshAsync(null);
        if (errors.Count == 0)
            services.Dialogs.ShowInfo(Loc["Order_SnapshotUpdated"]);
    }

    /// <summary>
    /// Prints the payment's receipt from the order's detail. Marking the payment
    /// printed reloads the page. The command (PrintReceiptCommand) prints the selected payment
    /// through it.
    /// </summary>
    private async Task PrintReceiptAsync(int paymentId)
    {
        var receipt = await services.Payments.ReceiptAsync(paymentId);
        // A missing receipt leads to a refresh so the page drops payments that no longer load.
        if (receipt is null)
        {
            await RefreshAsync(null);
            return;
        }

        // Confirmation is asked only for unprinted, non-voided payments; reprints and voided
        // receipts export directly.
        if (!receipt.Payment.IsPrinted && !receipt.Payment.IsVoided &&
            !services.Dialogs.Confirm(Loc.Format("Payment_PrintLockAsk", receipt.ReceiptNumber)))
            return;

        var model = new PaymentReceiptModel(receipt.Payment, receipt.Order, receipt.BalanceAfter);
        var exported = await services.Pdf.ExportAsync(
            Order.Number,
            Loc.Format("Pdf_FileReceipt", receipt.ReceiptNumber.Replace('/', '-')),
            DocumentLanguage, Order.Number, receipt.Payment.Date,
            context => PaymentReceiptDocument.Generate(model, context));
        // The payment is marked printed only after a successful export, and only on its first
        // print.
        if (exported && !receipt.Payment.IsPrinted)
        {
            await services.Payments.MarkPrintedAsync(receipt.Payment.Id);
            await RefreshAsync(null);
        }
    }
}
