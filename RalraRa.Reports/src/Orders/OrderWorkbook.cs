namespace RalraRa.Reports.Orders;

using System.Globalization;
using ClosedXML.Excel;
using RalraRa.Core.Orders;
using RalraRa.Localization;
using RalraRa.Reports.Bom;
using RalraRa.Reports.Excel;

/// <summary>
/// The order as its customer still wants it: a sheet of positions with their prices.
/// </summary>
public static class OrderWorkbook
{
    private const int ColumnCount = 7;
    private const string MoneyFormat = "#,##0.00";

    // A thumbnail row is 60 pt high (about 80 px); a thumbnail is at most 110 px wide.
    private const double PictureRowHeightPt = 60;
    private const int PictureMaxPx = 110;

    /// <param name="culture">The culture that texts and dates are written in.</param>
    public static void Write(
        Stream output,
        Order order,
        OrderTotals totals,
        string? companyName,
        CultureInfo culture,
        bool demo)
    {
        ArgumentNullException.ThrowIfNull(output);
        ArgumentNullException.ThrowIfNull(order);
        ArgumentNullException.ThrowIfNull(totals);
        ArgumentNullException.ThrowIfNull(culture);

        var text = new BomText(culture);
        using var workbook = GarravioWorkbook.Create();
        var sheet = workbook.Worksheets.Add(text[nameof(Strings.Order_SheetName)]);

        var row = 1;

        if (demo)
        {
            var notice = sheet.Cell(row++, 1);
            notice.Value = text[nameof(Strings.Watermark_Demo)];
            notice.Style.Font.Bold = true;
            notice.Style.Font.FontSize = 16;
            notice.Style.Font.FontColor = XLColor.Red;
        }

        var title = sheet.Cell(row++, 1);
        title.Value = text.Format(nameof(Strings.Order_DocumentTitle), order.Number, order.Date.ToString("d", culture));
        title.Style.Font.Bold = true;
        title.Style.Font.FontSize = 14;

        if (!string.IsNullOrWhiteSpace(companyName))
            sheet.Cell(row++, 1).Value = text.Format(nameof(Strings.Order_Seller), companyName!);

        if (order.Customer is { } customer)
        {
            sheet.Cell(row++, 1).Value = text.Format(nameof(Strings.Order_CustomerLine), customer.Name);
            // Only non-blank contact fields are joined, so no stray commas appear; if all are
            // blank, the line is skipped and no row is used.
            var details = string.Join(", ", new[] { customer.Phone, customer.Email, customer.Address }.Where(s => !string.IsNullOrWhiteSpace(s)));
            if (details.Length > 0)
                sheet.Cell(row++, 1).Value = details;
        }

        // Status on the customer's document too: a quotation and a signed contract have to sit side
        // by side without anyone caring which one was printed in the morning.
        sheet.Cell(row++, 1).Value = text.Format(nameof(Strings.Order_StatusLine),
            text.Enum(order.Status), order.Currency);

        if (!string.IsNullOrWhiteSpace(order.Note))
            sheet.Cell(row++, 1).Value = order.Note;

        // One empty row between the heading block and the table.
        row++;

        var header = new[]
        {
            nameof(Strings.Field_No), nameof(Strings.Field_Drawing), nameof(Strings.Field_ItemName), nameof(Strings.Field_SizeMm),
            nameof(Strings.Field_Quantity), nameof(Strings.Field_UnitPrice), nameof(Strings.Field_Total)
        };
        for (var c = 0; c < header.Length; c++)
            sheet.Cell(row, c + 1).Value = text[header[c]];
        // The header fills all seven columns; ColumnCount has to match the length of the header
        // arrays here and in WriteExtras.
        var headerRow = sheet.Range(row, 1, row, ColumnCount);
        headerRow.Style.Font.Bold = true;
        headerRow.Style.Fill.BackgroundColor = XLColor.FromHtml("#F3F4F6");
        headerRow.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
        // Freezing up to the header row keeps the title block and the column headings visible
        // while scrolling the positions.
        sheet.SheetView.FreezeRows(row);
        row++;

        // What the customer pays for each position, taken from the same OrderTotals.
        var customerPrices = order.CustomerPrices(totals);
        // Index into customerPrices.Lines, advanced once per ordered item; this assumes
        // CustomerPrices yields exactly one line per item, in the same order as OrderedItems.
        var priceIndex = 0;

        foreach (var item in order.OrderedItems)
        {
            var priced = customerPrices.Lines[priceIndex++];

            sheet.Cell(row, 1).Value = item.Position;
            sheet.Cell(row, 3).Value = string.IsNullOrWhiteSpace(item.Note) ? item.Name : item.Name + "\n" + item.Note;
            sheet.Cell(row, 3).Style.Alignment.WrapText = true;
            sheet.Cell(row, 4).Value = Mm(item.WidthMm) + " × " + Mm(item.HeightMm);
            sheet.Cell(row, 5).Value = item.Quantity;
            // An item without a material price gets a dash in both price cells even if a priced
            // line exists for it, so unit price and total stay blank together.
            SetMoney(sheet.Cell(row, 6), item.UnitMaterialPrice is { } ? priced.UnitPrice : null);
            SetMoney(sheet.Cell(row, 7), item.UnitMaterialPrice is { } ? priced.Total : null);
            sheet.Range(row, 1, row, ColumnCount).Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;

            if (item.Thumbnail is { Length: > 0 } png)
                AddPicture(sheet, row, png);

            row++;
        }

        // The order extras, under their own heading.
        row = WriteExtras(sheet, row, CustomerExtras.Of(order, customerPrices), text);

        // One empty row separates the totals from the rows above.
        row++;
        foreach (var line in OrderTotalsText.Lines(order, totals, culture, customerPrices))
        {
            sheet.Cell(row, 6).Value = line.Label;
            SetMoney(sheet.Cell(row, 7), line.Amount);
            if (line.IsGrand)
            {
                var grand = sheet.Range(row, 6, row, 7);
                grand.Style.Font.Bold = true;
                grand.Style.Border.TopBorder = XLBorderStyleValues.Thin;
            }

            row++;
        }

        // The currency the amounts are in, under the totals.
        sheet.Cell(row, 7).Value = order.Currency.ToString();
        sheet.Cell(row, 7).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;

        // Fixed widths for the number, drawing and name columns; the rest fit their content.
        sheet.Column(1).Width = 5;
        sheet.Column(2).Width = 18;
        sheet.Column(3).Width = 40;
        // AdjustToContents measures rows 1 to row, including the currency line written last, and
        // clamps widths to between 10 and 40.
        sheet.Columns(4, ColumnCount).AdjustToContents(1, row, 10, 40);

        workbook.SaveAs(output);
    }

    /// <summary>The shared order extras rows, under their own heading, the next row index returned.</summary>
    private static int WriteExtras(
        IXLWorksheet sheet, int row, IReadOnlyList<CustomerExtraLine> extras, BomText text)
    {
        if (extras.Count == 0)
            return row;

        // One empty row separates the extras from the positions.
        row++;
        sheet.Cell(row, 1).Value = text[nameof(Strings.Order_Extras)];
        sheet.Cell(row, 1).Style.Font.Bold = true;
        row++;

        var header = new[]
        {
            nameof(Strings.Field_No), nameof(Strings.Field_ExtraOwner), nameof(Strings.Field_Name), nameof(Strings.Field_Unit),
            nameof(Strings.Field_Quantity), nameof(Strings.Field_ExtraUnitPrice), nameof(Strings.Field_Total)
        };
        for (var c = 0; c < header.Length; c++)
            sheet.Cell(row, c + 1).Value = text[header[c]];
        var headerRow = sheet.Range(row, 1, row, ColumnCount);
        headerRow.Style.Font.Bold = true;
        headerRow.Style.Fill.BackgroundColor = XLColor.FromHtml("#F3F4F6");
        headerRow.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
        row++;

        // Extras get their own running number from 1, independent of item positions.
        var number = 1;
        foreach (var e in extras)
        {
            sheet.Cell(row, 1).Value = number++;
            sheet.Cell(row, 2).Value = e.PositionText(text);
            sheet.Cell(row, 2).Style.Alignment.WrapText = true;
            sheet.Cell(row, 3).Value = e.Name;
            sheet.Cell(row, 3).Style.Alignment.WrapText = true;
            sheet.Cell(row, 4).Value = e.UnitText(text);
            if (e.Quantity is { } qty)
            {
                sheet.Cell(row, 5).Value = qty;
                sheet.Cell(row, 5).Style.NumberFormat.Format = "#,##0.###";
            }
            else SetMoney(sheet.Cell(row, 5), null);

            SetMoney(sheet.Cell(row, 6), e.UnitPrice);
            SetMoney(sheet.Cell(row, 7), e.Total);
            sheet.Range(row, 1, row, ColumnCount).Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
            row++;
        }

        return row;
    }

    private static void AddPicture(IXLWorksheet sheet, int row, byte[] png)
    {
        try
        {
            using var stream = new MemoryStream(png);
            var picture = sheet.AddPicture(stream, ClosedXML.Excel.Drawings.XLPictureFormat.Png)
                .MoveTo(sheet.Cell(row, 2), xOffset: 2, yOffset: 2);

            // Shrink the thumbnail to fit its cell: at most the maximum width, and the row height in
            // pixels less the offsets, so it does not spill into the neighbouring cells.
            var scale = Math.Min(1.0, Math.Min(
                PictureMaxPx / (double)picture.OriginalWidth, (PictureRowHeightPt * 96 / 72 - 4) / picture.OriginalHeight));
            // Casting to int truncates, so a scaled size never exceeds the limits above.
            picture.WithSize(
                (int)(picture.OriginalWidth * scale),
                (int)(picture.OriginalHeight * scale));

            // Only rows that actually got a picture are raised to the thumbnail height; rows whose
            // thumbnail is empty or fails to load keep the default height.
            sheet.Row(row).Height = PictureRowHeightPt;
        }
        catch (ArgumentException)
        {
            // A truncated or corrupt thumbnail must not throw the whole order back at the seller.
        }
    }

    /// <summary>
    /// Invariant culture and "0.#" give one decimal at most, with a dot whatever the document
    /// culture: 1234.56 becomes "1234.6", 900 becomes "900".
    /// </summary>
    private static string Mm(decimal value) => value.ToString("0.#", CultureInfo.InvariantCulture);

    private static void SetMoney(IXLCell cell, decimal? amount)
    {
        if (amount is { } sum)
        {
            // Rounded to cents before it reaches the cell, so the stored value matches what the
            // "#,##0.00" format displays, with halves going away from zero.
            cell.Value = Math.Round(sum, 2, MidpointRounding.AwayFromZero);
            cell.Style.NumberFormat.Format = MoneyFormat;
        }
        else
        {
            // A missing amount shows as a dash.
            cell.Value = "—";
            cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
        }
    }
}
