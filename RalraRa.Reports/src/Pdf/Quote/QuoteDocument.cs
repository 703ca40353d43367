/*
 * Builds a customer quote as a QuestPDF document and can render it straight to PDF bytes. Create
 * wraps the page layout under a title plus the order number, and Content stacks the sections from
 * top to bottom: parties, a position table, extras, totals, quote terms, note and signatures. Each
 * section is a private helper that reads only the QuoteModel and the context's localized text.
 * Terms is public and also backs the printed terms section: it picks a template and fills in the
 * advance percentage and the amount due.
 */
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using QuestPDF.Helpers;
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Localization;
using RalraRa.Reports.Bom;

namespace RalraRa.Reports.Pdf.Quote;

/// <summary>
/// The customer quote: parties from Order.Customer, one "drawing + info" block per position,
/// unit price and line total per position, extra lines, totals, quote terms, note, signatures.
/// </summary>
public static class QuoteDocument
{
    // Millimetres: the size of the drawing shown beside each position's facts.
    private const float DrawingWidthMm = 62;
    private const float DrawingHeightMm = 62;

    /// <summary>
    /// Renders the composed document to a PDF byte array in one step. Null arguments are rejected
    /// inside Create before any layout work starts.
    /// </summary>
    public static byte[] Generate(QuoteModel model, PdfDocumentContext context)
    {
        return Create(model, context).GeneratePdf();
    }

    public static IDocument Create(QuoteModel model, PdfDocumentContext context)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(context);

        // The localized title is used twice: once with the order number as the document title, and
        // once on its own as the page heading.
        string title = context.Text["Pdf_Quote_Title"];
        return PdfLayout.Create(context, $"{title} {model.Order.Number}", document =>
        {
            PdfLayout.Page(document, context, title, landscape: false, content =>
            {
                Content(content, model, context);
            });
        });
    }

    private static void Content(IContainer container, QuoteModel model, PdfDocumentContext context)
    {
        BomText text = context.Text;

        container.Column(column =>
        {
            column.Spacing(6);

            column.Item().Element(c => Parties(c, model, context));

            // The table appears only when there are positions. The header sits in
            // Decoration.Before, so QuestPDF repeats it on every page the table spans. Each
            // position block uses ShowEntire, so a drawing is never split from its facts across a
            // page break.
            if (model.Lines.Count > 0)
            {
                column.Item().Decoration(table =>
                {
                    table.Before().Element(c => TableHeader(c, text, model));
                    table.Content().Column(rows =>
                    {
                        foreach (var line in model.Lines)
                        {
                            rows.Item().ShowEntire().Element(c => PositionBlock(c, line, model, text));
                        }
                    });
                });
            }

            if (model.Extras.Count > 0)
            {
                column.Item().PaddingTop(4).Element(c => Extras(c, model, text));
            }

            // Totals always print, even with no positions or extras. The block is a fixed 90 mm
            // wide, right-aligned, and kept whole on one page.
            column.Item().ShowEntire().AlignRight().Width(90, Unit.Millimetre)
                .Element(c => Totals(c, model, text));

            // A null result from Terms drops the whole section, heading included. Splitting on
            // '\n' and trimming '\r' handles both LF and CRLF text; for example, "A\r\nB" prints
            // as the two lines "A" and "B".
            string? terms = Terms(model, context);
            if (terms is not null)
            {
                column.Item().PaddingTop(6).Column(section =>
                {
                    section.Item().Text(text["Pdf_QuoteTerms"]).Bold();
                    foreach (var line in terms.Split('\n'))
                    {
                        section.Item().Text(line.TrimEnd('\r'));
                    }
                });
            }

            // A note that is empty or only whitespace is skipped. Otherwise it prints trimmed, and
            // the heading and note stay together on one page.
            if (!string.IsNullOrWhiteSpace(model.Order.Note))
            {
                column.Item().ShowEntire().Column(note =>
                {
                    note.Item().Text(text["Pdf_Note"]).Bold();
                    note.Item().Text(model.Order.Note.Trim());
                });
            }

            column.Item().ShowEntire().PaddingTop(18).Element(c => Signatures(c, text));
        });
    }

    /// <summary>
    /// The quote text that actually prints -- order snapshot first, then the company's own, then
    /// the catalogued default -- with the advance placeholders filled.
    /// </summary>
    public static string? Terms(QuoteModel model, PdfDocumentContext context)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(context);

        // Normalizes the culture's two-letter language code so the company's terms are looked up
        // in the same language the PDF is printed in.
        string lang = AppLanguages.Normalize(context.Culture.TwoLetterISOLanguageName);
        // The catalogued default always comes from the context culture. With no company set, the
        // null-conditional passes null as the company candidate.
        string? template = QuoteTerms.Resolve(
            model.Order.QuoteTerms,
            context.Company?.QuoteTerms(lang),
            DefaultTerms(context.Culture));
        // Returns null only when resolution gives no template at all, and the caller then omits
        // the terms section.
        if (template is null)
        {
            return null;
        }

        // The order's own advance percentage takes priority. Otherwise the company default is
        // used, and 50 is the fallback when the company lookup yields null.
        decimal percent = model.Order.AdvancePercentOr(context.Company?.DefaultAdvancePercent ?? 50m);
        // The advance is taken from the grand total, so it tracks every extra and total line
        // included in Totals.Total.
        decimal due = PaymentBalance.AdvanceOf(model.Totals.Total, percent);
        // The amount is formatted as money for the context culture and followed by the model's
        // currency code, so the filled placeholder reads as an amount with its currency.
        return QuoteTerms.Fill(template, percent, $"{new BomText(context.Culture).Money(due)} {model.Currency}", context.Culture);
    }

    /// <summary>
    /// Reads the catalogued default terms for a given culture, independent of any company or order.
    /// </summary>
    public static string DefaultTerms(CultureInfo culture)
    {
        return new BomText(culture)["Pdf_QuoteTermsDefault"];
    }

    private static void Parties(IContainer container, QuoteModel model, PdfDocumentContext context)
    {
        BomText text = context.Text;
        Order order = model.Order;

        container.Row(row =>
        {
            row.RelativeItem().Border(0.5f, Unit.Point).BorderColor(PdfLayout.Rule).Padding(5).Column(c =>
            {
                c.Item().Text(text["Pdf_Customer"]).FontSize(7.5f).FontColor(PdfLayout.Muted);
                // The "customer" caption prints even when the order has no customer. Each optional
                // field prints trimmed and only when it is not blank.
                if (order.Customer is { } customer)
                {
                    c.Item().Text(customer.Name).FontSize(10.5f).Bold();
                    if (!string.IsNullOrWhiteSpace(customer.Address))
                    {
                        c.Item().Text(customer.Address.Trim());
                    }
                    if (!string.IsNullOrWhiteSpace(customer.Phone))
                    {
                        c.Item().Text(customer.Phone.Trim());
                    }
                    if (!string.IsNullOrWhiteSpace(customer.Email))
                    {
                        c.Item().Text(customer.Email.Trim());
                    }
                    if (!string.IsNullOrWhiteSpace(customer.TaxId))
                    {
                        c.Item().Text(text.Format("Pdf_TaxId", customer.TaxId.Trim()));
                    }
                }
            });

            // A 6-point spacer between the customer box and the quote-details box.
            row.ConstantItem(6);

            row.RelativeItem().Border(0.5f, Unit.Point).BorderColor(PdfLayout.Rule).Padding(5).Column(c =>
            {
                c.Item().Text(text.Format("Pdf_QuoteNumber", order.Number)).FontSize(10.5f).Bold();
                c.Item().Text(text.Format("Pdf_Date", context.FormatDate(order.Date)));
                c.Item().Text(text.Format("Pdf_Currency", order.Currency));
                // Shows the number of lines and the sum of their quantities. For example, two
                // lines with quantities 3 and 1 give 2 and 4.
                if (model.Lines.Count > 0)
                {
                    c.Item().Text(text.Format("Pdf_PositionCount", model.Lines.Count,
                        model.Lines.Sum(l => l.Position.Quantity)));
                }
            });
        });
    }

    /// <summary>
    /// Column widths here must match the row in PositionBlock: the drawing width, a relative
    /// description with 6 padding, then 14, 26 and 26 mm. If one side changes, the headers stop
    /// lining up with the values.
    /// </summary>
    private static void TableHeader(IContainer container, BomText text, QuoteModel model)
    {
        container.Element(PdfLayout.HeaderCell).Row(row =>
        {
            row.ConstantItem(DrawingWidthMm, Unit.Millimetre).Text(text["Field_Drawing"]);
            row.RelativeItem().PaddingLeft(6).Text(text["Pdf_Description"]);
            row.ConstantItem(14, Unit.Millimetre).AlignRight().Text(text["Pdf_Qty"]);
            row.ConstantItem(26, Unit.Millimetre).AlignRight().Text($"{text["Field_UnitPrice"]}, {model.Currency}");
            row.ConstantItem(26, Unit.Millimetre).AlignRight().Text($"{text["Field_Total"]}, {model.Currency}");
        });
    }

    private static void PositionBlock(
        IContainer container, QuoteLine line, QuoteModel model, BomText text)
    {
        PdfPosition p = line.Position;

        // Each position is one row with a bottom rule. The drawing cell is fixed at DrawingWidthMm
        // by DrawingHeightMm, so every row is at least that tall.
        container.BorderBottom(0.4f).BorderColor(PdfLayout.Rule).PaddingVertical(4).Row(row =>
        {
            row.ConstantItem(DrawingWidthMm, Unit.Millimetre)
                .Height(DrawingHeightMm, Unit.Millimetre)
                .Element(c => PdfDrawing.Position(c, p, text));

            row.RelativeItem().PaddingLeft(6).Column(c =>
            {
                c.Spacing(1.5f);

                c.Item().Text(t =>
                {
                    // The position label is bold in the accent colour. The item name, when
                    // present, follows on the same line after two spaces.
                    t.Span(text.Format("Pdf_Position", p.Position)).Bold().FontColor(PdfLayout.Accent);
                    if (!string.IsNullOrWhiteSpace(p.Item.Name))
                    {
                        t.Span("  " + p.Item.Name.Trim()).Bold();
                    }
                });

                c.Item().Text(text.Format("Pdf_Size",
                    text.Mm(p.WidthMm), text.Mm(p.HeightMm)));

                if (p.Construction is { } construction)
                {
                    c.Item().Text(text.Format("Pdf_Type", text.Enum(construction.Type)));
                    // One extra line is printed for each sliding field in the construction, so a
                    // construction with none adds nothing here.
                    foreach (var sash in construction.Fields.Where(f => f.Fill.IsSliding()))
                    {
                        c.Item().Text(text.SlidingSash(sash));
                    }
                }

                // An empty system name skips the line. Unlike the colour, a whitespace-only name
                // is not treated as empty.
                if (p.SystemName.Length > 0)
                {
                    c.Item().Text(text.Format("Pdf_System", p.SystemName));
                }
                if (!string.IsNullOrWhiteSpace(p.ColorName))
                {
                    c.Item().Text(text.Format("Pdf_Color", p.ColorName));
                }
                if (p.GlassDescriptions.Count > 0)
                {
                    c.Item().Text(text.Format("Pdf_Glass", string.Join("; ", p.GlassDescriptions)));
                }
                // Area and perimeter are rounded to three decimals before formatting; for example,
                // 1.23456 m² prints as 1.235. The line is small and muted.
                c.Item().Text(text.Format("Pdf_AreaPerimeter",
                    text.Area(Math.Round(p.AreaM2, 3)),
                    text.Number(Math.Round(p.PerimeterM, 3))))
                    .FontSize(7.5f).FontColor(PdfLayout.Muted);

                if (!string.IsNullOrWhiteSpace(p.Item.Note))
                {
                    c.Item().Text(p.Item.Note.Trim()).Italic();
                }
            });

            // The quantity is formatted with the text culture, and prices go through Money, so a
            // missing price prints as a dash.
            row.ConstantItem(14, Unit.Millimetre).AlignRight()
                .Text(p.Quantity.ToString(text.Culture));
            row.ConstantItem(26, Unit.Millimetre).AlignRight()
                .Text(Money(text, line.UnitPrice));
            row.ConstantItem(26, Unit.Millimetre).AlignRight()
                .Text(Money(text, line.Total)).Bold();
        });
    }

    /// <summary>
    /// Construction-less lines below the positions, each with its owner, quantity, unit price
    /// and total.
    /// </summary>
    private static void Extras(IContainer container, QuoteModel model, BomText text)
    {
        // Five columns, with the last three fixed at 26 mm. Both blocks span the full width, so
        // the two rightmost columns line up with the unit price and total columns of the position
        // table.
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                columns.RelativeColumn(3);
                columns.RelativeColumn(2);
                columns.ConstantColumn(26, Unit.Millimetre);
                columns.ConstantColumn(26, Unit.Millimetre);
                columns.ConstantColumn(26, Unit.Millimetre);
            });

            table.Header(header =>
            {
                header.Cell().Element(PdfLayout.HeaderCell).Text(text["Order_Extras"]);
                header.Cell().Element(PdfLayout.HeaderCell).Text(text["Field_ExtraOwner"]);
                header.Cell().Element(PdfLayout.HeaderCell).AlignRight().Text(text["Field_Quantity"]);
                header.Cell().Element(PdfLayout.HeaderCell).AlignRight()
                    .Text($"{text["Field_ExtraUnitPrice"]}, {model.Currency}");
                header.Cell().Element(PdfLayout.HeaderCell).AlignRight()
                    .Text($"{text["Field_Total"]}, {model.Currency}");
            });

            foreach (var extra in model.Extras)
            {
                table.Cell().Element(PdfLayout.Cell).Text(extra.Name);
                table.Cell().Element(PdfLayout.Cell).Text(extra.PositionText(text));
                // The quantity is followed by its unit text. TrimEnd removes the trailing space
                // when the unit text is empty, and a missing quantity shows a dash.
                table.Cell().Element(PdfLayout.Cell).AlignRight()
                    .Text(extra.Quantity is { } quantity
                        ? $"{text.Number(quantity)} {extra.UnitText(text)}".TrimEnd()
                        : "—");
                table.Cell().Element(PdfLayout.Cell).AlignRight().Text(Money(text, extra.UnitPrice));
                table.Cell().Element(PdfLayout.Cell).AlignRight().Text(Money(text, extra.Total)).Bold();
            }
        });
    }

    private static void Totals(IContainer container, QuoteModel model, BomText text)
    {
        container.PaddingTop(4).Column(column =>
        {
            // Lines print in the model's order. A grand line gets an accent rule above it, and its
            // label and amount are bolded at 11 points.
            foreach (var line in model.TotalLines)
            {
                column.Item().Element(c => line.IsGrand
                        ? c.BorderTop(0.8f).BorderColor(PdfLayout.Accent).PaddingTop(2)
                        : c)
                    .Row(row =>
                    {
                        // The label and amount text descriptors are kept so the grand-line styling
                        // can be applied after both cells exist.
                        var label = row.RelativeItem().Text(line.Label);
                        var amount = row.ConstantItem(32, Unit.Millimetre).AlignRight()
                            .Text($"{text.Money(line.Amount)} {model.Currency}");
                        if (line.IsGrand)
                        {
                            label.Bold().FontSize(11);
                            amount.Bold().FontSize(11);
                        }
                    });
            }
        });
    }

    /// <summary>
    /// Two equal-width signature blocks, seller then customer, separated by a 20 mm gap.
    /// </summary>
    private static void Signatures(IContainer container, BomText text)
    {
        container.Row(row =>
        {
            row.RelativeItem().Element(c => Signature(c, text["Pdf_SignatureSeller"]));
            row.ConstantItem(20, Unit.Millimetre);
            row.RelativeItem().Element(c => Signature(c, text["Pdf_SignatureCustomer"]));
        });

        void Signature(IContainer c, string who)
        {
            c.Column(col =>
            {
                col.Item().Text(who).Bold();
                // The 22-point padding above the rule leaves room for a handwritten signature.
                col.Item().PaddingTop(22).LineHorizontal(0.6f).LineColor(Colors.Black);
                col.Item().Text(text["Pdf_SignatureLine"]).FontSize(7.5f).FontColor(PdfLayout.Muted);
            });
        }
    }

    /// <summary>
    /// Shared by position and extra cells: a null amount prints as an em dash, and any other amount
    /// goes through BomText.Money.
    /// </summary>
    private static string Money(BomText text, decimal? amount)
    {
        return amount is { } value ? text.Money(value) : "—";
    }
}
