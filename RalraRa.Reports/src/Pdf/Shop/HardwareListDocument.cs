/*
 * Builds a PDF list of an order's hardware and accessory materials, with a table for each BOM
 * group and signature blocks for the person issuing and the person receiving. Create collects the
 * material lines from the positions' BOMs, keeping only the groups in Groups. It then lays out the
 * order line, the problems block, the group tables and the signature row. Generate renders that
 * same document to bytes. All captions come from context.Text, which is passed on to Group.
 */
using RalraRa.Core.Bom;
using RalraRa.Core.Orders;
using RalraRa.Reports.Bom;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RalraRa.Reports.Pdf.Shop;

/// <summary>Ведомость фурнитуры и уплотнителей для заказа.</summary>
public static class HardwareListDocument
{
    /// <summary>Группы, попадающие в документ.</summary>
    public static readonly BomGroup[] Groups = [BomGroup.Hardware, BomGroup.Accessories];

    /// <summary>
    /// Null arguments are rejected in Create with ArgumentNullException before any layout starts.
    /// </summary>
    public static byte[] Generate(Order order, IReadOnlyList<PdfPosition> positions, PdfDocumentContext context)
        => Create(order, positions, context).GeneratePdf();

    public static IDocument Create(Order order, IReadOnlyList<PdfPosition> positions, PdfDocumentContext context)
    {
        ArgumentNullException.ThrowIfNull(order);
        ArgumentNullException.ThrowIfNull(positions);
        ArgumentNullException.ThrowIfNull(context);

        // Lines are built once, outside the layout callbacks, so each callback reuses the same
        // filtered list.
        var lines = MaterialList.Build(ShopDocuments.Boms(positions), Groups);
        var text = context.Text;
        var title = text["Pdf_Hardware_Title"];

        return PdfLayout.Create(context, title + " " + order.Number, document => PdfLayout.Page(document, context, title, false, content
            => content.Column(column =>
            {
                column.Spacing(6);
                column.Item().Element(c => ShopDocuments.OrderLine(c, order, text));
                ShopDocuments.Problems(column, order, positions, text);

                // An empty list gives only this italic notice, because the loop below adds no
                // tables, but the signature row is still drawn.
                if (lines.Count == 0)
                    column.Item().Text(text["Pdf_Hardware_Empty"]).Italic();

                // GroupBy keeps groups in the order they first appear in lines and keeps the line
                // order inside each group.
                foreach (var group in lines.GroupBy(l => l.Group))
                    column.Item().Element(c => Group(c, group.Key, group.ToList(), text));

                // ShowEntire moves the whole signature row to the next page rather than splitting
                // it, and a fixed 20 mm gap separates the two equal-width blocks.
                column.Item().ShowEntire().PaddingTop(16).Row(row =>
                {
                    row.RelativeItem().Element(c => Signature(c, text["Pdf_Hardware_IssuedBy"]));
                    row.ConstantItem(20, Unit.Millimetre);
                    row.RelativeItem().Element(c => Signature(c, text["Pdf_Hardware_ReceivedBy"]));
                });
            })));

        // Each block is a bold role caption, a rule 18 pt below it, and a small muted caption
        // under the rule.
        void Signature(IContainer c, string who) => c.Column(col =>
        {
            col.Item().Text(who).Bold();
            col.Item().PaddingTop(18).LineHorizontal(0.6f);
            col.Item().Text(text["Pdf_SignatureLine"]).FontSize(7.5f).FontColor(PdfLayout.Muted);
        });
    }

    private static void Group(IContainer container, BomGroup group, IReadOnlyList<MaterialListLine> lines, BomText text)
    {
        container.Column(column =>
        {
            column.Item().PaddingTop(4).Text(text.Enum(group)).Bold().FontSize(11).FontColor(PdfLayout.Accent);

            column.Item().Table(table =>
            {
                table.ColumnsDefinition(c =>
                {
                    // This 8 mm column holds an empty bordered 3.5 mm square on every row, so its
                    // header cell is blank.
                    c.ConstantColumn(8, Unit.Millimetre);
                    // The remaining width is shared 1.3 : 3.0 : 0.7 : 0.8 : 1.4, which totals 7.2,
                    // so the name column gets 3.0 / 7.2, about 42%.
                    c.RelativeColumn(1.3f);
                    c.RelativeColumn(3.0f);
                    c.RelativeColumn(0.7f);
                    c.RelativeColumn(0.8f);
                    c.RelativeColumn(1.4f);
                });
                table.Header(h =>
                {
                    h.Cell().Element(PdfLayout.HeaderCell).Text(string.Empty);
                    h.Cell().Element(PdfLayout.HeaderCell).Text(text["Field_Code"]);
                    h.Cell().Element(PdfLayout.HeaderCell).Text(text["Field_Name"]);
                    h.Cell().Element(PdfLayout.HeaderCell).Text(text["Field_Unit"]);
                    h.Cell().Element(PdfLayout.HeaderCell).AlignRight().Text(text["Pdf_Qty"]);
                    h.Cell().Element(PdfLayout.HeaderCell).PaddingLeft(8).Text(text["Pdf_Hardware_Positions"]);
                });

                foreach (var line in lines)
                {
                    table.Cell().Element(PdfLayout.Cell).AlignMiddle().Width(3.5f, Unit.Millimetre)
                        .Height(3.5f, Unit.Millimetre).Border(0.6f, Unit.Point);
                    table.Cell().Element(PdfLayout.Cell).Text(line.Code).Bold();
                    table.Cell().Element(PdfLayout.Cell).Text(line.Name);
                    table.Cell().Element(PdfLayout.Cell).Text(text.Enum(line.Unit));
                    table.Cell().Element(PdfLayout.Cell).AlignRight().Text(text.Number(line.Quantity)).Bold();
                    // Position labels are joined with ", " into one cell.
                    table.Cell().Element(PdfLayout.Cell).PaddingLeft(8).Text(string.Join(", ", line.Positions));
                }
            });
        });
    }
}
