/*
 * Lays out a PDF sheet for one order that shows its positions as sketch cells, three to a row,
 * under the order line and the problem blocks. Create builds the document and Generate renders it
 * to bytes. The grid is a dynamic component: on each page QuestPDF calls Rows.Compose, which uses
 * its State to know how many rows earlier pages took and decides how many more rows fit. The
 * totals line is placed only with the final batch of rows. Cell draws one position: a header, the
 * drawing, and size and material lines.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using RalraRa.Core.Orders;
using RalraRa.Reports.Bom;

namespace RalraRa.Reports.Pdf.Shop;

#pragma warning disable CA1506 // Документ описывается линейной цепочкой колонок

/// <summary>3 позиции в ряд с эскизами — одним взглядом видно все размеры партии.</summary>
public static class PositionsSheetDocument
{
    /// <summary>
    /// Cells per row; it sets the table columns, the ceiling division into rows and the index of
    /// each page's first position.
    /// </summary>
    private const int Columns = 3;

    /// <summary>
    /// Cell height limit: a row is never drawn taller than this, even when the page has room to
    /// spare.
    /// </summary>
    private const float CellHeight = 192.7559f;
    /// <summary>
    /// Height used to decide how many rows fit on a page; Compose never makes a cell shorter than
    /// this.
    /// </summary>
    private const float MinCellHeight = 164.40945f;

    /// <summary>
    /// Applied on every side of a cell, so each row needs 2 * CellPadding on top of the cell
    /// height.
    /// </summary>
    private const float CellPadding = 2f;

    /// <summary>QuestPDF измеряет в point (1/72 дюйма), не в миллиметрах.</summary>
    private const float PointsPerMm = 2.8346457f;

    /// <summary>
    /// Builds the document with Create and renders it to PDF bytes in memory.
    /// </summary>
    public static byte[] Generate(Order order, IReadOnlyList<PdfPosition> positions, PdfDocumentContext context)
    {
        return Create(order, positions, context).GeneratePdf();
    }

    public static IDocument Create(Order order, IReadOnlyList<PdfPosition> positions, PdfDocumentContext context)
    {
        ArgumentNullException.ThrowIfNull(order);
        ArgumentNullException.ThrowIfNull(positions);
        ArgumentNullException.ThrowIfNull(context);

        var text = context.Text;
        string title = text["Pdf_Positions_Title"];

        // The document title is the localized title followed by the order number.
        return PdfLayout.Create(context, title + " " + order.Number, document =>
        {
            PdfLayout.Page(document, context, title, true, content => content.Column(column =>
            {
                column.Spacing(4);
                column.Item().Element(c => ShopDocuments.OrderLine(c, order, text));
                ShopDocuments.Problems(column, order, positions, text);
                // Dynamic so that rows are split across pages instead of one tall column
                // overflowing the page.
                column.Item().Dynamic(new Rows(positions, text));
            }));
        });
    }

    private static void Cell(IContainer container, PdfPosition p, BomText text)
    {
        container
            .Border(0.6f, Unit.Point).BorderColor(PdfLayout.Rule).Padding(4)
            .Decoration(decoration =>
            {
                decoration.Before().PaddingBottom(2).Row(row =>
                {
                    row.RelativeItem().Text(t =>
                    {
                        t.Span(text.Format("Pdf_Position", p.Position))
                            .Bold().FontColor(PdfLayout.Accent);
                        // A name that is blank or only whitespace is left out; otherwise it is
                        // trimmed and set after the position number.
                        if (!string.IsNullOrWhiteSpace(p.Item.Name))
                        {
                            t.Span("  " + p.Item.Name.Trim()).Bold();
                        }
                    });
                    row.AutoItem().Text($"× {p.Quantity}").Bold().FontSize(11);
                });

                decoration.Content().Element(c => PdfDrawing.Position(c, p, text, fieldNumbers: true, caption: false));

                decoration.After().PaddingTop(2).DefaultTextStyle(s => s.FontSize(8f)).Column(c =>
                {
                    c.Item().Text(text.Format(
                        "Pdf_Positions_SizeLine",
                        text.Mm(p.WidthMm),
                        text.Mm(p.HeightMm),
                        text.Area(decimal.Round(p.AreaM2, 3)),
                        text.Number(decimal.Round(p.PerimeterM, 3)))).Bold();

                    // Joins only the non-blank values: "A · B", or just "A", or an empty string
                    // when both are blank, in which case no line is written.
                    string material = string.Join(" · ", new[] { p.SystemName, p.ColorName }.Where(s => !string.IsNullOrWhiteSpace(s)));
                    if (material.Length > 0)
                    {
                        c.Item().Text(material);
                    }

                    if (p.GlassDescriptions.Count > 0)
                    {
                        c.Item().Text(text.Format("Pdf_Glass", string.Join("; ", p.GlassDescriptions)));
                    }

                    c.Item().Text(text["Pdf_ViewFromInside"]).FontSize(6.5f).FontColor(PdfLayout.Muted);
                });
            });
    }

    /// <summary>
    /// Ряды эскизов, которые режутся по страницам, а не выпихивают колонку за низ.
    /// </summary>
    private sealed class Rows(IReadOnlyList<PdfPosition> positions, BomText text) : IDynamicComponent<int>
    {
        /// <summary>
        /// Half a point taken off the available height, so rows that fit only exactly at the limit
        /// are not counted as fitting.
        /// </summary>
        private const float Tolerance = 0.5f;

        /// <summary>
        /// Number of grid rows already laid out on earlier pages; QuestPDF keeps it between Compose
        /// calls.
        /// </summary>
        public int State { get; set; }

        public DynamicComponentComposeResult Compose(DynamicContext context)
        {
            ArgumentNullException.ThrowIfNull(context);

            // Ceiling division gives the total row count, minus the rows already placed: with 7
            // positions there are 3 rows, and with State 2 one row is left.
            int remainingRows = (positions.Count + Columns - 1) / Columns - State;
            float available = context.AvailableSize.Height - Tolerance;

            // Total is built here only to measure its height, so the last-page test can reserve
            // room for it.
            var totalContainer = context.CreateElement(Total);
            float totalHeight = totalContainer.Size.Height;

            // Counts as the last page only if every remaining row at minimum height fits together
            // with the totals line. With no positions left, only the totals need to fit.
            bool isLastPage = remainingRows * (MinCellHeight + 2 * CellPadding) + totalHeight <= available;

            int maxRows = Math.Max(0, (int)(available / (MinCellHeight + 2 * CellPadding)));
            // When this is not the last page, one row is held back so the totals never end up
            // alone. Example: available 499.5, 3 rows left, each row 168.41: the last-page test
            // fails, maxRows is 2, and 2 rows are placed.
            int rows = isLastPage ? remainingRows : Math.Min(maxRows, remainingRows - 1);

            // The space left, after the totals on the last page, is shared among the rows, less 4
            // for the padding, and capped at CellHeight. Since rows was chosen using the minimum
            // height, the result is never below MinCellHeight. In the example, 499.5 / 2 - 4 =
            // 245.75, capped to 192.76.
            float height = rows > 0
                ? Math.Min(CellHeight, (available - (isLastPage ? totalHeight : 0)) / rows - 4f)
                : CellHeight;

            // Index of the first position for this page: State rows times three columns.
            int first = State * Columns;
            var content = context.CreateElement(container =>
            {
                container.Column(column =>
                {
                    // No table is added when rows is 0, for example when an empty list leaves only
                    // the totals.
                    if (rows > 0)
                    {
                        column.Item().Table(table =>
                        {
                            table.ColumnsDefinition(c =>
                            {
                                for (int i = 0; i < Columns; i++)
                                {
                                    c.RelativeColumn();
                                }
                            });

                            foreach (var position in positions.Skip(first).Take(rows * Columns))
                            {
                                table.Cell().Padding(CellPadding).Height(height)
                                    .Element(c => Cell(c, position, text));
                            }
                        });
                    }

                    if (isLastPage)
                    {
                        column.Item().Element(Total);
                    }
                });
            });

            // Moves State forward, so the next call starts from the first row not yet placed.
            State += rows;
            return new DynamicComponentComposeResult
            {
                Content = content,
                HasMoreContent = !isLastPage,
            };
        }

        private void Total(IContainer container)
        {
            // Adds up quantity, area × quantity and perimeter × quantity over all positions, not
            // just this page. For example, 2 × 1.5 m² plus 1 × 0.8 m² gives 3.8 m².
            container.PaddingTop(4).AlignRight().Text(text.Format(
                "Pdf_Positions_Total",
                positions.Sum(p => p.Quantity),
                text.Area(decimal.Round(positions.Sum(p => p.AreaM2 * p.Quantity), 3)),
                text.Number(decimal.Round(positions.Sum(p => p.PerimeterM * p.Quantity), 3)))).Bold();
        }
    }
}
