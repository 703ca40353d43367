/*
 * Builds the order's printable PDFs and the small helpers that the order screen uses for display
 * and selection. The receipt command hands the selected payment's id to the receipt printer inside
 * Mutate. The quote is built from the order, the catalog, the VAT and the context culture. The
 * positions sheet, glass order and hardware list each load positions with a default BomPricing.
 * The option predicates compare each choice with the order's current value.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App.Localization;
using RalraRa.Core.Bom;
using RalraRa.Core.Catalog;
using RalraRa.Core.Orders;
using RalraRa.Core.Pricing;
using RalraRa.Data.Services;
using RalraRa.Reports.Orders;
using RalraRa.Reports.Pdf;
using RalraRa.Reports.Pdf.Quote;
using RalraRa.Reports.Pdf.Shop;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>Edit one order: header, configured items and live totals.</summary>
public sealed partial class OrderDetailViewModel : ObservableObject
{
    [RelayCommand(CanExecute = nameof(HasSelectedPayment))]
    private Task PrintReceiptAsync()
    {
        // Reads SelectedPayment once, so the lambda uses the payment that was selected when the
        // command ran. With no payment selected, the command finishes without printing.
        var payment = SelectedPayment;
        return payment is null ? Task.CompletedTask : Mutate(() => PrintReceiptAsync(payment.Payment.Id));
    }

    private bool IsCurrentLanguage(LanguageOption option) => option.Code == Loc.Language;

    private string PinFailureLine(PositionPins pins) =>
        Loc.Text(new PositionFailure(Order.Number, pins.Position, pins.Reasons).ToWarning());

    private string PinSummaryLine(PositionPins pins) =>
        $"{pins.Position}{pins.Name}{Loc.PinsText(pins.Pins)}";

    private byte[] QuotePdf(PdfDocumentContext context) =>
        QuoteDocument.Generate(QuoteModel.Build(Order, catalog, pricingData.Vat, context.Culture), context);

    private byte[] PositionsSheetPdf(PdfDocumentContext context) =>
        PositionsSheetDocument.Generate(Order, PdfPosition.Load(Order, catalog, default(BomPricing)), context);

    private byte[] GlassOrderPdf(PdfDocumentContext context) =>
        GlassOrderDocument.Generate(Order, PdfPosition.Load(Order, catalog, default(BomPricing)), catalog, context);

    private byte[] HardwareListPdf(PdfDocumentContext context) =>
        HardwareListDocument.Generate(Order, PdfPosition.Load(Order, catalog, default(BomPricing)), context);

    private bool IsOrderCustomer(Option<int> option) => option.Value == Order.CustomerId;

    private bool IsOrderCurrency(Option<Currency> option) => option.Value == Order.Currency;

    private bool IsOrderDiscountKind(Option<DiscountKind> option) => option.Value == Order.DiscountKind;

    /// <summary>
    /// Formats the amount in the order's currency and keeps the line's grand-total flag.
    /// </summary>
    private TotalLine ToTotalLine(OrderTotalLine line) =>
        new(line.Label, OrderFormat.Money(Loc, line.Amount, Order.Currency), line.IsGrand);

    private void ApplyExtraPricing(OrderExtra extra, OrderItem? item)
    {
        // Given an item, only that item is priced. With null, every item of the order is passed.
        List<OrderItem> items = item is not null ? [item] : Order.Items;
        OrderExtraPricer.Apply(extra, items, pricingData.Extras, pricingData.Catalog, pricingData.Rates, Order.Currency);
    }
}
