/*
 * Builds a QuestPDF payment receipt, or refund receipt, for one payment against an order. Create
 * checks its inputs, builds the title through Title, and hands a content callback to PdfLayout;
 * Generate renders that document to PDF bytes. Content stacks its blocks top to bottom: an
 * optional voided banner, the party and receipt boxes, the amount block, the balance summary, and
 * the signatures. Each label comes from the context's BomText, and the refund flag swaps several
 * of them. The Signature and Line helpers lay out repeated rows.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using RalraRa.Core.Payments;
using Column = QuestPDF.Fluent.ColumnDescriptor;
namespace RalraRa.Reports.Pdf.Payments;

public static class PaymentReceiptDocument
{
    public static byte[] Generate(
        PaymentReceiptModel model,
        PdfDocumentContext context) =>
        Create(model, context).GeneratePdf();

    /// <summary>
    /// Both arguments are checked before any layout is built, so a null fails here rather than
    /// inside the layout callbacks.
    /// </summary>
    public static IDocument Create(
        PaymentReceiptModel model,
        PdfDocumentContext context)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(context);

        var title = Title(model, context.Text);
        return PdfLayout.Create(context, title, document =>
            PdfLayout.Page(document, context, title, false, content =>
                Content(content, model, context)));
    }

    /// <summary>
    /// The refund flag selects the title key, and the receipt number fills in its placeholder.
    /// </summary>
    public static string Title(PaymentReceiptModel model, Bom.BomText text)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(text);
        return text.Format(model.Payment.IsRefund ? "Pdf_RefundReceipt_Title"
            : "Pdf_Receipt_Title", model.ReceiptNumber);
    }

    private static void Content(
        IContainer container,
        PaymentReceiptModel model,
        PdfDocumentContext context)
    {
        var text = context.Text;
        var payment = model.Payment;
        var order = model.Order;

        container.Column(column =>
        {
            column.Spacing(8);

            // The voided banner comes first so that it sits above every other block. A missing
            // void date or reason is formatted as an empty string instead of being left out.
            if (payment.IsVoided)
            {
                column.Item()
                    .Background(PdfLayout.ErrorFill).Border(0.8f)
                    .BorderColor(PdfLayout.Error).Padding(6)
                    .Text(text.Format("Pdf_ReceiptVoided",
                        payment.VoidedOn is { } voided
                            ? context.FormatDate(voided)
                            : string.Empty,
                        payment.VoidReason ?? string.Empty))
                    .Bold().FontColor(PdfLayout.Error);
            }

            column.Item().Row(row =>
            {
                row.RelativeItem()
                    .Border(0.5f).BorderColor(PdfLayout.Rule).Padding(5)
                    .Column(c =>
                    {
                        // For a refund the money goes to the customer, so this box is labelled
                        // "paid to" rather than "paid by".
                        c.Item().Text(text[payment.IsRefund
                                ? "Pdf_ReceiptPaidTo" : "Pdf_ReceiptPaidBy"])
                            .FontSize(7.5f).FontColor(PdfLayout.Muted);

                        // Without a customer, the box holds only its label. Address and phone are
                        // each trimmed, and a blank value is skipped, so no empty lines are
                        // printed.
                        if (order.Customer is { } customer)
                        {
                            c.Item().Text(customer.Name)
                                .Bold().FontSize(10.5f);
                            foreach (var value in
                                new[] { customer.Address, customer.Phone })
                            {
                                if (!string.IsNullOrWhiteSpace(value))
                                    c.Item().Text(value.Trim());
                            }

                            if (!string.IsNullOrWhiteSpace(customer.TaxId))
                            {
                                c.Item().Text(text.Format("Pdf_TaxId",
                                    customer.TaxId.Trim()));
                            }
                        }
                    });

                row.ConstantItem(6);

                row.RelativeItem()
                    .Border(0.5f).BorderColor(PdfLayout.Rule).Padding(5)
                    .Column(c =>
                    {
                        c.Item().Text(text.Format("Pdf_ReceiptNumber",
                                model.ReceiptNumber))
                            .Bold().FontSize(10.5f);
                        c.Item().Text(text.Format("Pdf_Date",
                            context.FormatDate(payment.Date)));
                        c.Item().Text(text.Format("Pdf_ReceiptOrder",
                            order.Number,
                            context.FormatDate(order.Date)));
                    });
            });

            column.Item()
                .Border(0.5f).BorderColor(PdfLayout.Rule).Padding(8)
                .Column(c =>
                {
                    c.Spacing(3);
                    c.Item().Row(row =>
                    {
                        row.RelativeItem().AlignMiddle()
                            .Text(text[payment.IsRefund
                                ? "Pdf_ReceiptRefundAmount" : "Pdf_ReceiptAmount"])
                            .FontSize(11);
                        // The absolute value is shown and the refund label carries the direction,
                        // so an amount of -50 prints as "50" under the refund heading.
                        row.AutoItem()
                            .Text($"{text.Money(Math.Abs(payment.Amount))} {payment.Currency}")
                            .Bold().FontSize(16).FontColor(PdfLayout.Accent);
                    });

                    // The exchange-rate line appears only when a rate is set. The "0.######"
                    // format keeps up to six decimals and drops trailing zeros, so 1.250000 prints
                    // as "1.25". The converted amount is shown in the order's currency.
                    if (payment.Rate is { } rate)
                    {
                        Line(c, text.Format("Pdf_ReceiptRate",
                            payment.Currency,
                            rate.ToString("0.######", context.Culture),
                            order.Currency),
                            $"{text.Money(Math.Abs(payment.OrderAmount))} {order.Currency}");
                    }

                    Line(c, text["Pdf_ReceiptMethod"],
                        text.Enum(payment.Method));
                    if (payment.IsAdvance)
                    {
                        Line(c, text["Pdf_ReceiptPurpose"],
                            text["Pdf_ReceiptAdvance"]);
                    }
                    if (!string.IsNullOrWhiteSpace(payment.Note))
                        Line(c, text["Pdf_Note"], payment.Note.Trim());
                });

            // The balance lines use the order currency, not the payment currency.
            var balance = model.BalanceAfter;
            column.Item().AlignRight()
                .Width(95, Unit.Millimetre).Column(c =>
                {
                    c.Spacing(2);
                    Line(c, text["Pdf_ReceiptOrderTotal"],
                        $"{text.Money(balance.Due)} {order.Currency}");
                    Line(c, text["Pdf_ReceiptPaidToDate"],
                        $"{text.Money(balance.Paid)} {order.Currency}");
                    c.Item().BorderTop(0.6f).BorderColor(Colors.Black)
                        .PaddingTop(2).Row(r =>
                        {
                            // A negative remaining balance means the customer has overpaid. The
                            // label switches to "to return" and the absolute value is printed, so
                            // -20 shows as 20.
                            r.RelativeItem().Text(text[balance.Remaining < 0
                                    ? "Pdf_ReceiptToReturn" : "Pdf_ReceiptRemaining"])
                                .Bold();
                            r.AutoItem().Text($"{text.Money(Math.Abs(balance.Remaining))} {order.Currency}")
                                .Bold();
                        });
                });

            // ShowEntire keeps both signature blocks together on one page instead of letting the
            // row split across a page break.
            column.Item().PaddingTop(24).ShowEntire().Row(row =>
            {
                // The two signature captions swap with the refund flag, matching the direction of
                // the money.
                row.RelativeItem().Element(c =>
                    Signature(c, text[payment.IsRefund
                        ? "Pdf_ReceiptReturnedBy" : "Pdf_ReceiptReceivedBy"]));
                row.ConstantItem(20, Unit.Millimetre);
                row.RelativeItem().Element(c =>
                    Signature(c, text[payment.IsRefund
                        ? "Pdf_ReceiptPaidTo" : "Pdf_ReceiptPaidBy"]));
            });
        });

        // Local so that it can reuse the captured text. The bold caption is followed by 22 points
        // of blank space for the signature, then the line and a small muted note.
        void Signature(IContainer cell,
            string who) =>
            cell.Column(col =>
            {
                col.Item().Text(who).Bold();
                col.Item().PaddingTop(22).LineHorizontal(0.6f)
                    .LineColor(Colors.Black);
                col.Item().Text(text["Pdf_SignatureLine"])
                    .FontSize(7.5f).FontColor(PdfLayout.Muted);
            });
    }

    /// <summary>
    /// The label takes the remaining width and the value is sized to its content, so values line up
    /// along the right edge.
    /// </summary>
    private static void Line(Column column, string label, string value) =>
        column.Item().Row(r =>
        {
            r.RelativeItem().Text(label);
            r.AutoItem().Text(value);
        });
}
