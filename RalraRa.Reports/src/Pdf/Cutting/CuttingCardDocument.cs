/*
 * Builds a QuestPDF cutting card from a CuttingCardModel. Create checks its inputs, resolves a
 * localized title and hands PdfLayout one page whose body is drawn by Content; Generate renders
 * that document to bytes. Content splits the plan's warnings into position failures, unpinned
 * positions and the rest. It then emits one decorated section per cut group, with GroupHeader as
 * the section header and one Bar block per bar. A page break leads to Summary, a per-group table
 * followed by a plan-wide totals line. One CuttingText built from the context culture is passed to
 * every helper, so all labels and number formats share that culture.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using RalraRa.Core.Cutting;
using RalraRa.Core.Orders;
using RalraRa.Drawing;
using RalraRa.Reports.Bom;
using RalraRa.Reports.Cutting;
using RalraRa.Reports.Pdf.Shop;

namespace RalraRa.Reports.Pdf.Cutting;

/// <summary>
/// Karta cięcia jako PDF. Każdy pręt ma rysunek SVG z
/// <see cref="CuttingBarSvgExporter"/> oraz listę odcinków: numer porządkowy, długość,
/// kąty, oznaczenie odcinka i (tam, gdzie znana) wysokość klamki.
/// </summary>
public static class CuttingCardDocument
{
    /// <summary>
    /// Szerokość rysunku pręta przekazywana do eksportera SVG; w PDF rysunek jest dopasowany do szerokości kolumny.
    /// </summary>
    private const float BarSvgWidth = 1100f;

    /// <summary>
    /// Argument checks happen inside Create, so a null model or context throws before any rendering
    /// starts.
    /// </summary>
    public static byte[] Generate(CuttingCardModel model, PdfDocumentContext context)
    {
        return Create(model, context).GeneratePdf();
    }

    public static IDocument Create(CuttingCardModel model, PdfDocumentContext context)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(context);
        var text = new CuttingText(context.Culture);
        var title = text["Pdf_Cutting_Title"];
        // The document title is the localized title followed by every order number joined with ",
        // ", e.g. orders A1 and B2 give "title A1, B2"; the page header gets the bare title only.
        return PdfLayout.Create(
            context,
            title + " " + string.Join(", ", model.OrderNumbers),
            document => PdfLayout.Page(document, context, title, true,
                content => Content(content, model, text)));
    }

    private static void Content(IContainer container, CuttingCardModel model, CuttingText text)
    {
        // Piece labels carry their order reference only when the card covers more than one order;
        // with a single order the heading line already names it.
        var withOrder = model.OrderNumbers.Count > 1;
        container.Column(column =>
        {
            column.Spacing(8);
            column.Item().Text(text.Format("Pdf_Cutting_Orders", string.Join(", ", model.OrderNumbers))).Bold();

            // Failures are matched by message key and unpinned positions by
            // UnpinnedPosition.IsWarning, so a warning matching both tests would be listed in both
            // sections.
            var failures = model.Plan.Warnings.Where(w => w.MessageKey == "Order_PositionFailed").ToList();
            var unpinned = model.Plan.Warnings.Where(UnpinnedPosition.IsWarning).ToList();
            // Except has set semantics, so it removes both special groups and also collapses
            // duplicate general warnings to one bullet each.
            var warnings = model.Plan.Warnings.Except(failures).Except(unpinned).ToList();
            if (failures.Count > 0)
            {
                // Each special section gets its own BomText in the card's culture, so
                // ShopDocuments formats its headings the same way as the rest of the card.
                column.Item().Element(c => ShopDocuments.Failures(c, failures.Select(text.Warning), new BomText(text.Culture)));
            }

            // Nieprzypięte pozycje z planu mają osobną sekcję.
            if (unpinned.Count > 0)
            {
                column.Item().Element(c => ShopDocuments.Unpinned(c, unpinned.Select(text.Warning), new BomText(text.Culture)));
            }

            if (warnings.Count > 0)
            {
                // Any remaining general warnings share one shaded box with a bullet per warning;
                // when none remain, the box is left out.
                column.Item().Background(PdfLayout.WarningFill).Padding(5).Column(w =>
                {
                    w.Item().Text(text["Pdf_Warnings"]).Bold();
                    foreach (var warning in warnings)
                    {
                        w.Item().Text("• " + text.Warning(warning));
                    }
                });
            }

            foreach (var group in model.Plan.Groups)
            {
                // The group header sits in the decoration's Before slot, so QuestPDF repeats it at
                // the top of every page onto which the group's bars spill.
                column.Item().Decoration(section =>
                {
                    section.Before().Element(c => GroupHeader(c, group, model, text));
                    section.Content().Column(bars =>
                    {
                        foreach (var bar in group.Bars)
                        {
                            // ShowEntire keeps a bar's heading, drawing and piece table together
                            // on one page instead of splitting them.
                            bars.Item().ShowEntire().Element(c => Bar(c, group, bar, text, withOrder));
                        }
                    });
                });
            }

            // The summary always starts on a fresh page, even when the plan has no groups.
            column.Item().PageBreak();
            column.Item().Element(c => Summary(c, model, text));
        });
    }

    /// <summary>
    /// Nagłówek grupy: rodzaj i profil, wynik cięcia oraz odcinki zbyt długie.
    /// </summary>
    private static void GroupHeader(IContainer container, CutGroupResult group, CuttingCardModel model, CuttingText text)
    {
        // Opcjonalna etykieta profilu, dopisywana obok nazwy grupy.
        var name = model.ProfileName?.Invoke(group.Key);
        container
            .PaddingTop(4)
            .Background(PdfLayout.HeaderFill)
            .BorderBottom(0.8f)
            .BorderColor(PdfLayout.Accent)
            .Padding(4)
            .Column(c =>
            {
                c.Item().Text(t =>
                {
                    t.Span(text.Kind(group.Key.Kind) + ": ").FontColor(PdfLayout.Muted);
                    t.Span(text.GroupName(group.Key)).Bold().FontSize(11);
                    // Blank or whitespace-only names are skipped and others are trimmed, so a
                    // delegate returning "  " adds nothing to the header.
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        t.Span("  " + name.Trim());
                    }

                    if (group.Key.SystemCode is { } system)
                    {
                        t.Span("  (" + system + ")").FontColor(PdfLayout.Muted);
                    }
                });

                c.Item().Text(t =>
                {
                    // NewBars may return empty text; the header shows "0" instead, while the
                    // summary table prints the same empty text unchanged.
                    var bars = text.NewBars(group);
                    t.Span(text.Format("Pdf_Cutting_GroupLine",
                        bars.Length == 0 ? "0" : bars,
                        group.OffcutsUsed,
                        group.PieceCount,
                        text.Metres(group.PiecesLengthMm),
                        text.Metres(group.MaterialMm),
                        text.Percent(group.WastePercent)));
                    // The new-offcut clause is appended only when the group produced at least one
                    // new offcut.
                    if (group.NewOffcutCount > 0)
                    {
                        t.Span(" · " + text.Format("Pdf_Cutting_NewOffcuts", group.NewOffcutCount, text.Metres(group.NewOffcutsMm)));
                    }
                });

                // Each too-long piece gets its own danger-coloured line naming the group and the
                // piece length in mm.
                foreach (var piece in group.TooLong)
                {
                    c.Item().Text(text.Format("Cutting_PieceTooLong", text.GroupName(group.Key), text.Mm(piece.LengthMm))).FontColor(PdfLayout.Danger);
                }
            });
    }

    /// <summary>
    /// Pręt: rysunek SVG i kafelki odcinków — numer brany z <see cref="PlacedPiece.Number"/>.
    /// </summary>
    private static void Bar(IContainer container, CutGroupResult group, CutBar bar, CuttingText text, bool withOrder)
    {
        container.PaddingTop(4).Column(column =>
        {
            column.Item().Text(t =>
            {
                t.Span($"{text["Cutting_Bar"]} {bar.Number}").Bold();
                t.Span("  ·  " + text.BarSource(bar) + "  ·  " + text.Remainder(bar)).FontColor(PdfLayout.Muted);
                // Bars cut from existing stock get an extra bold tag in the warning colour, so
                // offcuts stand out from new bars.
                if (bar.IsOffcut)
                {
                    t.Span("  ·  " + text["Pdf_Cutting_FromStock"]).FontColor(PdfLayout.Warning).Bold();
                }
            });

            // The SVG is exported at BarSvgWidth and FitWidth scales it to the column, so the
            // drawing keeps its proportions at any page width.
            column.Item().Svg(CuttingBarSvgExporter.ExportBar(group, bar.Number, new CuttingDrawingOptions(1f, 24f, 12f, 60f, 4f), BarSvgWidth)).FitWidth();

            column.Item().Table(table =>
            {
                // With three equal columns the table places piece tiles left to right, three per
                // row, in bar.Pieces order.
                table.ColumnsDefinition(c =>
                {
                    c.RelativeColumn();
                    c.RelativeColumn();
                    c.RelativeColumn();
                });
                foreach (var placed in bar.Pieces)
                {
                    // Label may be null; PieceLabel receives it as is, and the handle height below
                    // is then skipped.
                    var label = placed.Piece.Label;
                    table.Cell().BorderBottom(0.3f).BorderColor(PdfLayout.Rule).PaddingVertical(1.5f).PaddingRight(6).Text(t =>
                    {
                        t.DefaultTextStyle(s => s.FontSize(8));
                        t.Span($"{placed.Number}  ").Bold().FontColor(PdfLayout.Accent);
                        t.Span(text.Mm(placed.Piece.LengthMm)).Bold();
                        t.Span("  " + text.Angles(placed.Piece) + "  ").FontColor(PdfLayout.Muted);
                        t.Span(text.PieceLabel(label, withOrder));
                        // The handle height is printed only when the label exists and
                        // HandleHeightMm has a value.
                        if (label?.HandleHeightMm is { } handle)
                        {
                            t.Span("  " + text.Format("Pdf_HandleHeight", text.Mm(handle))).Bold();
                        }
                    });
                }
            });
        });
    }

    /// <summary>
    /// Zestawienie grup: rodzaj, profil, nowe pręty, użyte zapasy, odcinki, długości w mb,
    /// odpad w mm i %, nowe zapasy; pod nim wiersz sumy całego planu.
    /// </summary>
    private static void Summary(IContainer container, CuttingCardModel model, CuttingText text)
    {
        var groups = model.Plan.Groups;
        container.Column(column =>
        {
            column.Spacing(6);
            column.Item().Text(text["Cutting_SheetSummary"]).Bold().FontSize(13).FontColor(PdfLayout.Accent);
            column.Item().Table(table =>
            {
                // Pierwsze dwie kolumny (rodzaj + profil) wyrównane do lewej, reszta do prawej.
                table.ColumnsDefinition(c =>
                {
                    // This gives a fixed 28 mm kind column, a wider profile column, a 1.4-weight
                    // new-bars column and seven equal columns: ten in all. That matches the ten
                    // headers and the ten cells each group row adds, so changing one count without
                    // the others shifts cells into the wrong columns.
                    c.ConstantColumn(28, Unit.Millimetre);
                    c.RelativeColumn(2.2f);
                    c.RelativeColumn(1.4f);
                    for (var index = 0; index < 7; index++)
                    {
                        c.RelativeColumn(1);
                    }
                });
                string[] headers =
                {
                    "Cutting_Kind", "Cutting_Profile", "Cutting_NewBars", "Cutting_OffcutsUsed",
                    "Cutting_Pieces", "Cutting_PiecesLengthM", "Cutting_MaterialM", "Cutting_WasteMm",
                    "Cutting_WastePercent", "Cutting_NewOffcuts",
                };
                table.Header(h =>
                {
                    for (var i = 0; i < headers.Length; i++)
                    {
                        // Headers from index 2 onward are right-aligned to sit over the numeric
                        // cells below them.
                        var cell = h.Cell().Element(PdfLayout.HeaderCell);
                        (i >= 2 ? cell.AlignRight() : cell).Text(text[headers[i]]);
                    }
                });
                foreach (var group in groups)
                {
                    // Etykieta profilu dopisywana do nazwy grupy, gdy jest podana.
                    var name = model.ProfileName?.Invoke(group.Key);
                    table.Cell().Element(PdfLayout.Cell).Text(text.Kind(group.Key.Kind));
                    table.Cell().Element(PdfLayout.Cell).Text(
                        string.IsNullOrWhiteSpace(name) ? text.GroupName(group.Key) : text.GroupName(group.Key) + "  " + name.Trim());
                    table.Cell().Element(PdfLayout.Cell).AlignRight().Text(text.NewBars(group));
                    // Counts are formatted with the card's culture so digit grouping matches the
                    // metre and percent values beside them.
                    table.Cell().Element(PdfLayout.Cell).AlignRight().Text(group.OffcutsUsed.ToString(text.Culture));
                    table.Cell().Element(PdfLayout.Cell).AlignRight().Text(group.PieceCount.ToString(text.Culture));
                    table.Cell().Element(PdfLayout.Cell).AlignRight().Text(text.Metres(group.PiecesLengthMm));
                    table.Cell().Element(PdfLayout.Cell).AlignRight().Text(text.Metres(group.MaterialMm));
                    table.Cell().Element(PdfLayout.Cell).AlignRight().Text(text.Mm(group.WasteMm));
                    table.Cell().Element(PdfLayout.Cell).AlignRight().Text(text.Percent(group.WastePercent));
                    table.Cell().Element(PdfLayout.Cell).AlignRight().Text(group.NewOffcutCount.ToString(text.Culture));
                }
            });

            // Totals are taken from the plan rather than summed from the rows. The line gives
            // material and waste in metres, while the rows give waste in mm and also list piece
            // length, which the totals omit.
            var totals = model.Plan.Totals;
            column.Item().AlignRight().Text(text.Format(
                "Pdf_Cutting_TotalLine",
                totals.NewBars,
                totals.OffcutsUsed,
                totals.Pieces,
                text.Metres(totals.MaterialMm),
                text.Metres(totals.WasteMm),
                text.Percent(totals.WastePercent)))
                .Bold();
        });
    }
}
