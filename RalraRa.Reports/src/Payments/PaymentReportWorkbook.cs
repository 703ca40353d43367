/*
 * Builds a one-sheet Excel payment report and saves it to the caller's stream. The sheet holds, in
 * order, an optional demo watermark, a title with the date range, an optional company name, a
 * frozen header, one line per payment and a totals block per currency and method. Write lays this
 * out top-down with a single row cursor, so each section's position depends on the ones before it.
 * HeaderRow and Money are the shared helpers for shaded header lines and two-decimal money cells,
 * and all labels come from BomText for the given culture.
 */
using System.Globalization;

using ClosedXML.Excel;

using RalraRa.Core.Payments;
using RalraRa.Core.Pricing;
using RalraRa.Reports.Bom;
using RalraRa.Reports.Excel;

namespace RalraRa.Reports.Payments;

/// <summary>
/// ClosedXML workbook of the filtered payment rows plus the per-currency totals.
/// Builds on <see cref="GarravioWorkbook"/>; monetary cells carry the invoice number
/// format and dates are real <see cref="DateTime"/> values.
/// </summary>
public static class PaymentReportWorkbook
{
    /// <summary>
    /// Used only through Money, so amounts stay numeric but display with two decimals, e.g. 1234.5
    /// shows as 1,234.50 in an English locale.
    /// </summary>
    private const string MoneyFormat = "#,##0.00";

    /// <summary>Column keys, in order.</summary>
    public static readonly string[] Headers =
    [
        "Field_Date", "Field_ReceiptNumber", "Field_OrderNumber", "Field_Customer",
        "Field_PaymentMethod", "Field_Advance", "Field_Amount", "Field_Currency",
        "Field_Rate", "Field_AmountInOrderCurrency", "Field_OrderCurrency", "Field_Note",
        "Field_VoidedOn", "Field_VoidReason",
    ];

    /// <summary>Writes the workbook for an already-filtered set of rows.</summary>
    public static void Write(
        Stream output,
        IReadOnlyList<PaymentReportRow> rows,
        DateOnly from,
        DateOnly to,
        string companyName,
        CultureInfo culture,
        bool demo)
    {
        // companyName is not checked: null or blank just skips the company line.
        ArgumentNullException.ThrowIfNull(output);
        ArgumentNullException.ThrowIfNull(rows);
        ArgumentNullException.ThrowIfNull(culture);

        BomText text = new(culture);

        using XLWorkbook workbook = GarravioWorkbook.Create();
        IXLWorksheet sheet = workbook.Worksheets.Add(text["Payments_SheetName"]);

        // Each section writes at row and then advances it. With demo and a company name the header
        // lands on row 5 and data starts on row 6. Without them the header is row 3.
        int row = 1;

        // DEMO watermark, written before anything else.
        if (demo)
        {
            IXLCell watermark = sheet.Cell(row++, 1);
            watermark.Value = text["Watermark_Demo"];
            watermark.Style.Font.Bold = true;
            watermark.Style.Font.FontSize = 16;
            watermark.Style.Font.FontColor = XLColor.Red;
        }

        IXLCell title = sheet.Cell(row++, 1);
        title.Value = text.Format(
            "Payments_ReportTitle",
            from.ToString("d", culture),
            to.ToString("d", culture));
        title.Style.Font.Bold = true;
        title.Style.Font.FontSize = 14;

        if (!string.IsNullOrWhiteSpace(companyName))
        {
            sheet.Cell(row++, 1).Value = companyName;
        }

        row++;

        HeaderRow(sheet, row, [.. Headers.Select(h => text[h])]);
        // Freezes every row up to and including the header, so the title block and column labels
        // stay visible while scrolling.
        sheet.SheetView.FreezeRows(row);
        row++;

        foreach (PaymentReportRow entry in rows)
        {
            OrderPayment payment = entry.Payment;

            // DateOnly becomes midnight DateTime so Excel stores a real date. The display format
            // is fixed and does not follow the culture.
            sheet.Cell(row, 1).Value = payment.Date.ToDateTime(TimeOnly.MinValue);
            sheet.Cell(row, 1).Style.DateFormat.Format = "dd.MM.yyyy";

            sheet.Cell(row, 2).Value = entry.ReceiptNumber;

            sheet.Cell(row, 3).Value = entry.OrderNumber;
            sheet.Cell(row, 4).Value = entry.CustomerName;
            sheet.Cell(row, 5).Value = text.Enum(payment.Method);
            // Non-advance payments get an empty cell rather than a "no" label.
            sheet.Cell(row, 6).Value = payment.IsAdvance ? text["Payments_Yes"] : string.Empty;

            Money(sheet.Cell(row, 7), payment.Amount);

            // The payment's own currency — never converted into the report currency.
            sheet.Cell(row, 8).Value = payment.Currency.ToString();

            // The rate is left blank when the payment has none.
            if (payment.Rate is { } rate)
            {
                // The rate is a plain number and gets no money format.
                sheet.Cell(row, 9).Value = rate;
            }

            Money(sheet.Cell(row, 10), payment.OrderAmount);
            sheet.Cell(row, 11).Value = entry.OrderCurrency.ToString();
            sheet.Cell(row, 12).Value = payment.Note ?? string.Empty;

            // IsVoided and VoidedOn are checked separately, so a voided payment without a date
            // keeps column 13 blank.
            if (payment.IsVoided)
            {
                if (payment.VoidedOn is { } voidedOn)
                {
                    sheet.Cell(row, 13).Value = voidedOn.ToDateTime(TimeOnly.MinValue);
                    sheet.Cell(row, 13).Style.DateFormat.Format = "dd.MM.yyyy";
                }

                sheet.Cell(row, 14).Value = payment.VoidReason ?? string.Empty;

                // A voided row stays on the sheet (it is history) but is greyed out.
                IXLRange voided = sheet.Range(row, 1, row, Headers.Length);
                voided.Style.Font.FontColor = XLColor.Gray;
                voided.Style.Font.Italic = true;
                // Set after the grey range style, so this one cell overrides the grey with red.
                sheet.Cell(row, 13).Style.Font.FontColor = XLColor.Red;
            }

            row++;
        }

        // Leaves one blank row between the payment lines and the totals block.
        row++;

        IXLCell totalsTitle = sheet.Cell(row++, 1);
        totalsTitle.Value = text["Payments_TotalsTitle"];
        totalsTitle.Style.Font.Bold = true;

        HeaderRow(
            sheet,
            row++,
            [
                text["Field_Currency"],
                text["Field_PaymentMethod"],
                text["Payments_Count"],
                text["Payments_Received"],
                text["Payments_Refunded"],
                text["Payments_Net"],
            ]);

        // No currency conversion in the totals.
        foreach (PaymentTotal total in PaymentReport.Totals(rows.Select(r => r.Payment)))
        {
            // Every row's payment is passed to Totals, voided ones included. A null Method marks a
            // currency's all-methods row, which is labelled and made bold below.
            sheet.Cell(row, 1).Value = total.Currency.ToString();
            sheet.Cell(row, 2).Value = total.Method is { } method
                ? text.Enum(method)
                : text["Payments_AllMethods"];
            sheet.Cell(row, 3).Value = total.Count;
            Money(sheet.Cell(row, 4), total.Received);
            Money(sheet.Cell(row, 5), total.Refunded);
            Money(sheet.Cell(row, 6), total.Net);

            // The cross-method row of a currency is shown in bold.
            if (total.Method is null)
            {
                sheet.Range(row, 1, row, 6).Style.Font.Bold = true;
            }

            row++;
        }

        // The note goes at row + 1, leaving a blank line after the last total. Row itself is not
        // advanced, so the width fitting below ignores this note.
        if (rows.Any(r => r.Payment.IsVoided))
        {
            sheet.Cell(row + 1, 1).Value = text["Payments_VoidedNotCounted"];
            sheet.Cell(row + 1, 1).Style.Font.Italic = true;
        }

        // Fits columns 1 to 14 to rows 1 through row, clamped to widths between 8 and 60.
        sheet.Columns(1, Headers.Length).AdjustToContents(1, row, 8, 60);
        workbook.SaveAs(output);
    }

    /// <summary>
    /// Writes labels from column 1 and styles only as many columns as there are labels. The
    /// 14-column data header and the 6-column totals header therefore each shade just their own
    /// width.
    /// </summary>
    private static void HeaderRow(IXLWorksheet sheet, int row, string[] headers)
    {
        for (int i = 0; i < headers.Length; i++)
        {
            sheet.Cell(row, i + 1).Value = headers[i];
        }

        IXLRange range = sheet.Range(row, 1, row, headers.Length);
        range.Style.Font.Bold = true;
        range.Style.Fill.BackgroundColor = XLColor.FromHtml("#F3F4F6");
        range.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
    }

    /// <summary>Monetary cells only: the "#,##0.00" format; every other cell stays general.</summary>
    private static void Money(IXLCell cell, decimal amount)
    {
        // Stored as a decimal value rather than text, so Excel can still sum and sort it.
        cell.Value = amount;
        cell.Style.NumberFormat.Format = MoneyFormat;
    }
}
