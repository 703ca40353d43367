using System.Globalization;
using ClosedXML.Excel;
using RalraRa.Core.Bom;
using RalraRa.Reports.Excel;

namespace RalraRa.Reports.Bom;

/// <summary>A spreadsheet of the materials list: header block → items grouped into categories →
/// categorised subtotals → total. Plain Excel (ClosedXML) — no Excel is
/// needed on the machine to write it.</summary>
public static class BomWorkbook
{
    /// <summary>
    /// The number of table columns, which must match the length of the header keys array below,
    /// because the header styling, the group rows, the subtotal and total ranges and the
    /// auto-sizing all span columns 1 to this value.
    /// </summary>
    private const int ColumnCount = 10;
    /// <summary>
    /// An Excel number format code that shows a thousands separator and exactly two decimals.
    /// </summary>
    private const string MoneyFormat = "#,##0.00";

    /// <summary>Writes the workbook to <paramref name="output"/>.</summary>
    public static void Write(Stream output, BillOfMaterials bom, BomDocumentInfo info, CultureInfo culture, bool demo)
    {
        // The arguments are checked before the workbook is created, so nothing is written to the
        // stream when an argument is null.
        ArgumentNullException.ThrowIfNull(output);
        ArgumentNullException.ThrowIfNull(bom);
        ArgumentNullException.ThrowIfNull(info);
        ArgumentNullException.ThrowIfNull(culture);

        var text = new BomText(culture);
        using var book = GarravioWorkbook.Create();
        var sheet = book.Worksheets.Add(text["Bom_SheetName"]);
        // A 1-based row cursor that always points at the next free row; each block below writes at
        // it and moves it on.
        int row = 1;

        // The demo watermark takes row 1, so every later row moves down by one.
        if (demo)
        {
            var watermark = sheet.Cell(row++, 1);
            watermark.Value = text["Watermark_Demo"];
            watermark.Style.Font.Bold = true;
            watermark.Style.Font.FontSize = 16;
            watermark.Style.Font.FontColor = XLColor.Red;
        }

        var title = sheet.Cell(row++, 1);
        title.Value = info.Title;
        title.Style.Font.Bold = true;
        title.Style.Font.FontSize = 14;
        foreach (string line in info.Details)
            sheet.Cell(row++, 1).Value = line;

        row++;   // a blank row before the table header

        // The order of these keys fixes columns 1 to 10, and the item loop below writes its cells
        // in the same order.
        string[] headers =
        {
            "Bom_Col_Element", "Bom_Col_Code", "Bom_Col_Name", "Bom_Col_Color", "Bom_Col_Size",
            "Bom_Col_Angles", "Bom_Col_Area", "Bom_Col_Quantity", "Bom_Col_PiecePrice", "Bom_Col_Total",
        };
        for (int i = 0; i < headers.Length; i++)
            sheet.Cell(row, i + 1).Value = text[headers[i]];
        var headerRange = sheet.Range(row, 1, row, ColumnCount);
        headerRange.Style.Font.Bold = true;
        headerRange.Style.Fill.BackgroundColor = XLColor.FromHtml("#F3F4F6");
        headerRange.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
        // This freezes every row down to and including the header, so the title block is frozen
        // too: with no watermark and two detail lines, the header sits on row 5 and rows 1 to 5
        // stay frozen.
        sheet.SheetView.FreezeRows(row);           // the column header stays on screen
        row++;

        // Groups are taken in ascending order of their enum values, and a group with no lines gets
        // neither a heading nor a subtotal.
        foreach (BomGroup group in Enum.GetValues<BomGroup>())
        {
            // The lines are materialised once so they can be counted and then iterated.
            var lines = bom.InGroup(group).ToList();
            if (lines.Count == 0) continue;

            sheet.Cell(row, 1).Value = text.Enum(group);
            sheet.Range(row, 1, row, ColumnCount).Style.Font.Bold = true;
            row++;

            foreach (BomLine line in lines)
            {
                sheet.Cell(row, 1).Value = text.Element(line);
                sheet.Cell(row, 2).Value = line.Code;
                sheet.Cell(row, 3).Value = line.Name;
                sheet.Cell(row, 4).Value = line.ColorCode ?? string.Empty;
                sheet.Cell(row, 5).Value = text.Size(line);
                sheet.Cell(row, 6).Value = text.Angles(line);
                sheet.Cell(row, 7).Value = text.Area(line);
                sheet.Cell(row, 8).Value = text.Quantity(line);
                SetMoney(sheet.Cell(row, 9), line.PiecePrice?.Amount);
                SetMoney(sheet.Cell(row, 10), line.TotalPrice?.Amount);
                row++;
            }

            // The subtotal of the category, sitting directly under its own items.
            sheet.Cell(row, 9).Value = text["Bom_Subtotal"];
            SetMoney(sheet.Cell(row, 10), bom.GroupTotal(group).Amount);
            sheet.Range(row, 9, row, ColumnCount).Style.Font.Italic = true;
            // Skipping two rows leaves one blank row after each subtotal, before the next group or
            // the grand total.
            row += 2;
        }

        sheet.Cell(row, 9).Value = text.Format("Bom_TotalIn", bom.Currency);
        SetMoney(sheet.Cell(row, 10), bom.Total.Amount);
        var totalRange = sheet.Range(row, 9, row, ColumnCount);
        totalRange.Style.Font.Bold = true;
        totalRange.Style.Border.TopBorder = XLBorderStyleValues.Thin;
        row++;

        // The total above can be shown while prices are incomplete, so this line flags it under
        // the total.
        if (!bom.IsPriceComplete)
            sheet.Cell(row++, 1).Value = text["Bom_PriceIncomplete"];

        if (bom.Warnings.Count > 0)
        {
            // This leaves one blank row between the total block and the warnings heading.
            row++;
            sheet.Cell(row++, 1).Value = text["Bom_Warnings"];
            foreach (var warning in bom.Warnings)
                sheet.Cell(row++, 1).Value = text.Warning(warning);
        }

        // The arguments are the first and last rows to measure and the minimum and maximum column
        // widths; row is one past the last written row at this point.
        sheet.Columns(1, ColumnCount).AdjustToContents(1, row, 10, 60);
        book.SaveAs(output);
    }

    /// <summary>A price in the money style, or a dash when it is not known — a missing price must
    /// never be written down as if it were zero.</summary>
    private static void SetMoney(IXLCell cell, decimal? amount)
    {
        if (amount is { } value)
        {
            // Rounding away from zero turns 2.345 into 2.35, where the default rounding to even
            // would give 2.34.
            cell.Value = Math.Round(value, 2, MidpointRounding.AwayFromZero);
            cell.Style.NumberFormat.Format = MoneyFormat;
        }
        else
        {
            // The dash is stored as text and right-aligned so it lines up with the numbers in the
            // same column.
            cell.Value = "—";
            cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
        }
    }
}
