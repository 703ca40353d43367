/*
 * Writes a cutting plan into an Excel workbook with two localized sheets. The first has one
 * summary row per cut group plus the plan's warnings. The second lists each bar's pieces with
 * their positions and the leftover. Both sheets take their texts from one CuttingText built for
 * the requested culture, and the demo flag puts a red watermark above each sheet's content.
 * Numeric cells hold real numbers with a display format, and the finished workbook is saved into
 * the caller's stream.
 */
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using RalraRa.Core.Cutting;
using RalraRa.Reports.Excel;

namespace RalraRa.Reports.Cutting;

/// <summary>Cutting summary and per-bar placements for RalraRa operators.</summary>
public static class CuttingWorkbook
{
    /// <summary>
    /// These are display formats only, so cells keep the full decimal values. Millimetres show one
    /// optional decimal, metres show two decimals with grouping, and percentages show two decimals.
    /// </summary>
    private const string MmFormat = "0.#";
    private const string MetreFormat = "#,##0.00";
    private const string PercentFormat = "0.00";

    /// <summary>
    /// A null output, plan, orderNumbers or culture throws before anything is written. The summary
    /// sheet is added before the bars sheet.
    /// </summary>
    public static void Write(
        Stream output,
        CuttingPlan plan,
        IReadOnlyList<string> orderNumbers,
        DateTime createdLocal,
        System.Globalization.CultureInfo culture,
        bool demo)
    {
        ArgumentNullException.ThrowIfNull(output);
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(orderNumbers);
        ArgumentNullException.ThrowIfNull(culture);

        var text = new CuttingText(culture);
        using var workbook = GarravioWorkbook.Create();
        WriteSummary(workbook.Worksheets.Add(text["Cutting_SheetSummary"]), plan, orderNumbers, createdLocal, text, demo);
        // Pieces carry order labels only when the plan spans more than one order number.
        WriteBars(workbook.Worksheets.Add(text["Cutting_SheetBars"]), plan, orderNumbers.Count > 1, text, demo);
        workbook.SaveAs(output);
    }

    private static int Header(
        IXLWorksheet sheet,
        IReadOnlyList<string> orderNumbers,
        DateTime createdLocal,
        CuttingText text,
        bool demo)
    {
        // Returns the header row, which sits after one blank row under the title: row 3 normally,
        // or row 4 when the watermark takes row 1.
        int row = 1;
        if (demo)
        {
            var watermark = sheet.Cell(row, 1);
            watermark.Value = text["Watermark_Demo"];
            watermark.Style.Font.Bold = true;
            watermark.Style.Font.FontSize = 16;
            watermark.Style.Font.FontColor = XLColor.Red;
            row += 1;
        }
        var title = sheet.Cell(row, 1);
        // The title joins all order numbers and adds the creation time in the culture's short
        // date-and-time pattern.
        title.Value = text.Format("Cutting_DocumentTitle", string.Join(", ", orderNumbers), createdLocal.ToString("g", text.Culture));
        title.Style.Font.Bold = true;
        title.Style.Font.FontSize = 14;
        return row + 2;
    }

    private static void HeaderRow(IXLWorksheet sheet, int row, CuttingText text, params string[] keys)
    {
        // Labels fill columns 1 to n in key order, and the styled range covers exactly those
        // columns.
        for (int column = 0; column < keys.Length; column++)
            sheet.Cell(row, column + 1).Value = text[keys[column]];
        IXLRange range = sheet.Range(row, 1, row, keys.Length);
        range.Style.Font.Bold = true;
        range.Style.Fill.BackgroundColor = XLColor.FromHtml("#F3F4F6");
        range.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
    }

    private static void WriteSummary(
        IXLWorksheet sheet,
        CuttingPlan plan,
        IReadOnlyList<string> orderNumbers,
        DateTime createdLocal,
        CuttingText text,
        bool demo)
    {
        int row = Header(sheet, orderNumbers, createdLocal, text, demo);
        string[] headers =
        [
            "Cutting_Kind", "Field_Code", "Bom_Col_Color", "Cutting_Pieces", "Cutting_PiecesLengthM",
            "Cutting_NewBars", "Cutting_OffcutsUsed", "Cutting_MaterialM", "Cutting_WasteMm",
            "Cutting_WastePercent", "Cutting_NewOffcuts"
        ];
        HeaderRow(sheet, row, text, headers);
        // Freezing through the header row keeps the title and column labels visible while the
        // groups scroll.
        sheet.SheetView.FreezeRows(row);
        row++;

        foreach (CutGroupResult group in plan.Groups)
        {
            sheet.Cell(row, 1).Value = text.Kind(group.Key.Kind);
            sheet.Cell(row, 2).Value = group.Key.Code;
            sheet.Cell(row, 3).Value = group.Key.ColorCode ?? string.Empty;
            sheet.Cell(row, 4).Value = group.PieceCount;
            // Lengths are held in millimetres but shown in metres here, e.g. 12340 mm becomes
            // 12.34.
            Number(sheet.Cell(row, 5), group.PiecesLengthMm / 1000m, MetreFormat);
            sheet.Cell(row, 6).Value = text.NewBars(group);
            sheet.Cell(row, 7).Value = group.OffcutsUsed;
            Number(sheet.Cell(row, 8), group.MaterialMm / 1000m, MetreFormat);
            Number(sheet.Cell(row, 9), group.WasteMm, MmFormat);
            Number(sheet.Cell(row, 10), group.WastePercent, PercentFormat);
            sheet.Cell(row, 11).Value = group.NewOffcutCount;
            row++;
        }

        if (plan.Warnings.Count > 0)
        {
            // A blank row separates the group table from the warnings, which sit in column 1, one
            // per row.
            row++;
            foreach (var warning in plan.Warnings)
            {
                var cell = sheet.Cell(row, 1);
                cell.Value = text.Warning(warning);
                // Position failures stand out in bold and a darker red; every other warning uses
                // amber.
                bool positionFailed = warning.MessageKey == "Order_PositionFailed";
                cell.Style.Font.FontColor = XLColor.FromHtml(positionFailed ? "#B91C1C" : "#B45309");
                cell.Style.Font.Bold = positionFailed;
                row++;
            }
        }

        // Widths fit the contents of rows 1 to row but are clamped between 8 and 40, so long
        // warnings in column 1 cannot widen it past 40.
        sheet.Columns(1, headers.Length).AdjustToContents(1, row, 8, 40);
    }

    private static void WriteBars(IXLWorksheet sheet, CuttingPlan plan, bool withOrder, CuttingText text, bool demo)
    {
        int row = 1;
        if (demo)
        {
            sheet.Cell(row, 1).Value = text["Watermark_Demo"];
            sheet.Cell(row, 1).Style.Font.Bold = true;
            sheet.Cell(row, 1).Style.Font.FontColor = XLColor.Red;
            // The watermark is followed by a blank row, so the first group title lands on row 3.
            row += 2;
        }

        // The headers repeat under every group title, so each group reads as its own table. This
        // sheet has no frozen rows.
        string[] headers = ["Cutting_Bar", "Cutting_Source", "Field_No", "Cutting_LengthMm", "Bom_Col_Angles", "Cutting_PositionMm", "Cutting_Element"];
        foreach (CutGroupResult group in plan.Groups)
        {
            var groupTitle = sheet.Cell(row, 1);
            groupTitle.Value = text.Kind(group.Key.Kind) + ": " + text.GroupName(group.Key);
            groupTitle.Style.Font.Bold = true;
            groupTitle.Style.Font.FontSize = 12;
            row++;
            HeaderRow(sheet, row, text, headers);
            row++;

            foreach (CutBar bar in group.Bars)
            {
                // Bar number and source appear only on the bar's first piece row, so the rows that
                // follow visually group under it.
                bool first = true;
                foreach (PlacedPiece placed in bar.Pieces)
                {
                    if (first)
                    {
                        sheet.Cell(row, 1).Value = bar.Number;
                        sheet.Cell(row, 2).Value = text.BarSource(bar);
                        first = false;
                    }
                    sheet.Cell(row, 3).Value = placed.Number;
                    Number(sheet.Cell(row, 4), placed.Piece.LengthMm, MmFormat);
                    sheet.Cell(row, 5).Value = text.Angles(placed.Piece);
                    Number(sheet.Cell(row, 6), placed.PositionMm, MmFormat);
                    sheet.Cell(row, 7).Value = text.PieceLabel(placed.Piece.Label, withOrder);
                    row++;
                }

                // One row in the element column states what is left of the bar. It is green when
                // the bar yields a new offcut and grey otherwise, and a hairline closes the bar's
                // block. A bar without pieces still gets this row, but without a bar number.
                var remainder = sheet.Cell(row, 7);
                remainder.Value = text.Remainder(bar);
                remainder.Style.Font.Italic = true;
                remainder.Style.Font.FontColor = bar.NewOffcutLengthMm.HasValue ? XLColor.FromHtml("#15803D") : XLColor.Gray;
                sheet.Range(row, 1, row, headers.Length).Style.Border.BottomBorder = XLBorderStyleValues.Hair;
                row++;
            }

            // Pieces that are too long for any bar follow as red notes, one per piece, giving the
            // code and the length.
            foreach (CutPiece piece in group.TooLong)
            {
                var warning = sheet.Cell(row, 7);
                warning.Value = text.Format("Cutting_PieceTooLong", group.Key.Code, text.Mm(piece.LengthMm));
                warning.Style.Font.FontColor = XLColor.Red;
                row++;
            }
            row++;
        }

        // Column widths are fixed here. Column 7 is the widest because it holds piece labels,
        // remainder notes and too-long warnings.
        sheet.Column(1).Width = 7;
        sheet.Column(2).Width = 30;
        sheet.Column(3).Width = 6;
        sheet.Columns(4, 6).Width = 12;
        sheet.Column(7).Width = 50;
    }

    /// <summary>
    /// Storing the decimal itself keeps the cell sortable and summable, while the format only
    /// controls how it is shown.
    /// </summary>
    private static void Number(IXLCell cell, decimal value, string format)
    {
        cell.Value = value;
        cell.Style.NumberFormat.Format = format;
    }
}
