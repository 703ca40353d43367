/*
 * Writes a profit report to a stream as an Excel workbook with ClosedXML. Write builds four sheets
 * in order: orders, groups, months and money. Each sheet starts with Title, which returns the
 * first free row. The sheet builders and the table helpers then take a row and return the next
 * free one, so content flows downward without fixed positions. Header arrays hold resource keys
 * that BomText translates when written. Money and Percent write numeric cells with a format, or a
 * right-aligned dash when the value is null.
 */
using System.Globalization;
using RalraRa.Core.Payments;
using RalraRa.Core.Pricing;
using RalraRa.Core.Profit;
using RalraRa.Reports.Bom;
using RalraRa.Reports.Excel;
using ClosedXML.Excel;

namespace RalraRa.Reports.Payments;

/// <summary>მოგების მოხსენების ცხრილური ექსპორტი: ფასები, თვითღირებულება, მარჟა და მოლარული.</summary>
public static class ProfitReportWorkbook
{
    /// <summary>
    /// Resource keys for the order table, fourteen in all. The count sets the header width, the red
    /// loss highlight and the autosize span, and the order must match the columns OrderRows fills
    /// (1–14).
    /// </summary>
    public static readonly string[] OrderHeaders =
    [
        "Field_OrderNumber",
        "Field_Customer",
        "Field_Date",
        "Field_Status",
        "Field_Currency",
        "Profit_ItemsSale",
        "Profit_ItemsCost",
        "Profit_ExtrasSale",
        "Profit_ExtrasCost",
        "Profit_Sale",
        "Field_Cost",
        "Field_Profit",
        "Profit_Margin",
        "Profit_MarkupOnCost",
    ];

    /// <summary>
    /// Nine keys matching SumTable's columns: label, currency, count, sale, cost, profit, margin,
    /// markup, and the unknown-cost note in column 9.
    /// </summary>
    public static readonly string[] SumHeaders =
    [
        "Profit_Group",
        "Field_Currency",
        "Field_OrderCount",
        "Profit_Sale",
        "Field_Cost",
        "Field_Profit",
        "Profit_Margin",
        "Profit_MarkupOnCost",
        "Profit_UnknownColumn",
    ];

    private const string MoneyFormat = "#,##0.00";
    private const string PercentFormat = "0.0%";
    /// <summary>
    /// Written in place of a null amount or percentage.
    /// </summary>
    private const string Unknown = "—";

    /// <summary>
    /// The sheets are added in tab order, and the workbook is disposed when this method returns,
    /// after SaveAs has written it.
    /// </summary>
    public static void Write(Stream output, ProfitReportResult report, string companyName, CultureInfo culture, bool demo)
    {
        ArgumentNullException.ThrowIfNull(output);
        ArgumentNullException.ThrowIfNull(report);
        ArgumentNullException.ThrowIfNull(culture);

        BomText text = new(culture);
        using XLWorkbook workbook = GarravioWorkbook.Create();
        OrdersSheet(workbook, report, companyName, text, demo);
        GroupsSheet(workbook, report, companyName, text, demo);
        MonthsSheet(workbook, report, companyName, text, demo);
        MoneySheet(workbook, report, companyName, text, demo);
        workbook.SaveAs(output);
    }

    private static void OrdersSheet(XLWorkbook workbook, ProfitReportResult report, string? company, BomText text, bool demo)
    {
        IXLWorksheet sheet = workbook.Worksheets.Add(text["Profit_SheetOrders"]);
        // Title returns the row after its block, so the order content starts below it.
        int row = Title(sheet, report, company, text, demo);
        if (report.UndatedOrders.Count > 0)
        {
            // The warning key depends on the date basis. It receives the number of undated orders
            // and their identifiers joined with commas.
            string note = text.Format(report.Basis == ProfitDateBasis.Completed ? "Profit_UndatedCompleted" : "Profit_UndatedConfirmed", report.UndatedOrders.Count, string.Join(", ", report.UndatedOrders));
            IXLCell warning = sheet.Cell(row, 1);
            warning.Value = note;
            warning.Style.Font.FontColor = XLColor.DarkOrange;
            row++;
        }

        // Leaves one blank row between the title block and the header.
        row++;
        HeaderRow(sheet, row, [.. OrderHeaders.Select(h => text[h])]);
        // Freezes every row up to and including the header, so the title and column names stay
        // visible while scrolling.
        sheet.SheetView.FreezeRows(row);
        // Orders start just below the header; the returned row is the one after the last order.
        row = OrderRows(sheet, row + 1, report.Orders, text);
        row++;
        // One totals line per currency, each labelled with a formatted "currency total" text.
        row = SumTable(sheet, row, text["Profit_TotalsTitle"], [.. report.Totals.Select(t => (text.Format("Profit_CurrencyTotal", t.Currency), t.Currency, t.Sum))], text);
        row++;

        // Post-increment writes to the current row and then moves down, so the label and hint take
        // two consecutive rows.
        IXLCell label = sheet.Cell(row++, 1);
        label.Value = text["Profit_TabCancelled"];
        label.Style.Font.Bold = true;
        sheet.Cell(row++, 1).Value = text["Profit_CancelledHint"];
        // The label and hint are written even with no cancelled orders; the table and its totals
        // appear only when there are some.
        if (report.Cancelled.Count > 0)
        {
            HeaderRow(sheet, row, [.. OrderHeaders.Select(h => text[h])]);
            row = OrderRows(sheet, row + 1, report.Cancelled, text);
            row = SumTable(sheet, row, null, [.. report.CancelledTotals.Select(t => (text.Format("Profit_CurrencyTotal", t.Currency), t.Currency, t.Sum))], text);
        }

        // Autosizes the order columns from row 1 to the last row used, with widths kept between 8
        // and 45.
        sheet.Columns(1, OrderHeaders.Length).AdjustToContents(1, row, 8, 45);
    }

    private static void GroupsSheet(XLWorkbook workbook, ProfitReportResult report, string? company, BomText text, bool demo)
    {
        IXLWorksheet sheet = workbook.Worksheets.Add(text["Profit_SheetGroups"]);
        // The +1 leaves a blank row below the title block.
        int row = Title(sheet, report, company, text, demo) + 1;
        row = SumTable(sheet, row, text["Profit_ByCustomer"], [.. report.Customers.Select(c => (c.CustomerName, c.Currency, c.Sum))], text);
        row++;
        // System rows are labelled through SystemName, so the special kinds get translated names
        // instead of a code.
        row = SumTable(sheet, row, text["Profit_BySystem"], [.. report.Systems.Select(s => (SystemName(s.System, text), s.Currency, s.Sum))], text);
        sheet.Columns(1, SumHeaders.Length).AdjustToContents(1, row, 8, 45);
    }

    private static void MonthsSheet(XLWorkbook workbook, ProfitReportResult report, string? company, BomText text, bool demo)
    {
        IXLWorksheet sheet = workbook.Worksheets.Add(text["Profit_SheetMonths"]);
        int row = Title(sheet, report, company, text, demo) + 1;
        // Nine columns like SumHeaders, but column 8 holds net payments instead of markup. That is
        // why SumCells is called without markup here.
        string[] headers =
        [
            "Profit_Month",
            "Field_Currency",
            "Field_OrderCount",
            "Profit_Sale",
            "Field_Cost",
            "Field_Profit",
            "Profit_Margin",
            "Profit_PaymentsNet",
            "Profit_UnknownColumn",
        ];
        HeaderRow(sheet, row, [.. headers.Select(h => text[h])]);
        sheet.SheetView.FreezeRows(row);
        row++;
        foreach (ProfitMonth month in report.Months)
        {
            // The month name comes from MonthName in the text culture and is followed by the year,
            // such as "March" and the year in an English culture.
            sheet.Cell(row, 1).Value = $"{MonthName(month.Month.Month, text.Culture)} {month.Month.Year}";
            sheet.Cell(row, 2).Value = month.Currency.ToString();
            sheet.Cell(row, 3).Value = month.Sum.Count;
            // With no orders in the month, columns 4–7 stay blank while the payment and unknown
            // columns are still filled.
            if (month.Sum.Count > 0)
            {
                Money(sheet.Cell(row, 4), month.Sum.Sale);
                SumCells(sheet, row, 5, month.Sum, markup: false);
            }

            Money(sheet.Cell(row, 8), month.PaymentsNet);
            UnknownCell(sheet.Cell(row, 9), month.Sum, month.Currency, text);
            row++;
        }

        sheet.Columns(1, headers.Length).AdjustToContents(1, row, 8, 45);
    }

    private static void MoneySheet(XLWorkbook workbook, ProfitReportResult report, string? company, BomText text, bool demo)
    {
        IXLWorksheet sheet = workbook.Worksheets.Add(text["Profit_SheetMoney"]);
        int row = Title(sheet, report, company, text, demo) + 1;
        Bold(sheet.Cell(row++, 1), text["Payments_TotalsTitle"]);
        HeaderRow(sheet, row++, [text["Field_Currency"], text["Field_PaymentMethod"], text["Payments_Count"], text["Payments_Received"], text["Payments_Refunded"], text["Payments_Net"]]);
        foreach (PaymentTotal total in report.PaymentTotals)
        {
            sheet.Cell(row, 1).Value = total.Currency.ToString();
            // A total without a method is the all-methods line, and it is bolded across the six
            // columns below.
            sheet.Cell(row, 2).Value = total.Method is { } method ? text.Enum(method) : text["Payments_AllMethods"];
            sheet.Cell(row, 3).Value = total.Count;
            Money(sheet.Cell(row, 4), total.Received);
            Money(sheet.Cell(row, 5), total.Refunded);
            Money(sheet.Cell(row, 6), total.Net);
            if (total.Method is null)
            {
                sheet.Range(row, 1, row, 6).Style.Font.Bold = true;
            }

            row++;
        }

        // The voided note appears only when at least one listed payment is voided.
        if (report.Payments.Any(p => p.Payment.IsVoided))
        {
            sheet.Cell(row++, 1).Value = text["Payments_VoidedNotCounted"];
        }

        row++;
        // The debt title carries the period's end date in the culture's short date format.
        Bold(sheet.Cell(row++, 1), text.Format("Profit_DebtTitle", report.Period.To.ToString("d", text.Culture)));
        HeaderRow(sheet, row++, [text["Field_OrderNumber"], text["Field_Customer"], text["Field_Status"], text["Field_Currency"], text["Field_Total"], text["Field_Paid"], text["Field_Remaining"]]);
        foreach (ProfitDebtRow debt in report.Debts)
        {
            sheet.Cell(row, 1).Value = debt.Number;
            sheet.Cell(row, 2).Value = debt.CustomerName;
            sheet.Cell(row, 3).Value = text.Enum(debt.Status);
            sheet.Cell(row, 4).Value = debt.Currency.ToString();
            Money(sheet.Cell(row, 5), debt.Due);
            Money(sheet.Cell(row, 6), debt.Paid);
            Money(sheet.Cell(row, 7), debt.Remaining);
            row++;
        }

        // Per-currency debt totals fill only the label, currency and remaining columns, leaving
        // the total and paid columns blank.
        foreach (ProfitDebtTotal total in report.DebtTotals)
        {
            sheet.Cell(row, 1).Value = text.Format("Profit_CurrencyTotal", total.Currency);
            sheet.Cell(row, 4).Value = total.Currency.ToString();
            Money(sheet.Cell(row, 7), total.Remaining);
            sheet.Range(row, 1, row, 7).Style.Font.Bold = true;
            row++;
        }

        sheet.Columns(1, 7).AdjustToContents(1, row, 8, 45);
    }

    /// <summary>
    /// Lays out, top down: an optional red demo watermark, the title with period start and end
    /// dates, the basis line, the company when it is not blank, and an italic hint. With demo and a
    /// company this fills rows 1–5 and returns 6.
    /// </summary>
    private static int Title(IXLWorksheet sheet, ProfitReportResult report, string? company, BomText text, bool demo)
    {
        int row = 1;
        if (demo)
        {
            IXLCell watermark = sheet.Cell(row++, 1);
            watermark.Value = text["Watermark_Demo"];
            watermark.Style.Font.Bold = true;
            watermark.Style.Font.FontSize = 16;
            watermark.Style.Font.FontColor = XLColor.Red;
        }

        IXLCell title = sheet.Cell(row++, 1);
        title.Value = text.Format("Profit_ReportTitle", report.Period.From.ToString("d", text.Culture), report.Period.To.ToString("d", text.Culture));
        title.Style.Font.Bold = true;
        title.Style.Font.FontSize = 14;
        sheet.Cell(row++, 1).Value = $"{text["Profit_Basis"]}: {text.Enum(report.Basis)}";
        if (!string.IsNullOrWhiteSpace(company))
        {
            sheet.Cell(row++, 1).Value = company;
        }

        IXLCell hint = sheet.Cell(row++, 1);
        hint.Value = text["Profit_Hint"];
        hint.Style.Font.Italic = true;
        return row;
    }

    /// <summary>
    /// რიცხვები რიცხვია, თარიღი — თარიღი, სტატუსი და ვალუტა წერილობითში იწერება.
    /// </summary>
    private static int OrderRows(IXLWorksheet sheet, int row, IEnumerable<ProfitReportRow> rows, BomText text)
    {
        foreach (ProfitReportRow order in rows)
        {
            sheet.Cell(row, 1).Value = order.Number;
            sheet.Cell(row, 2).Value = order.CustomerName;
            // The date-only value becomes a midnight date-time so Excel stores a real date. The
            // fixed dd.MM.yyyy format ignores the culture.
            sheet.Cell(row, 3).Value = order.Date.ToDateTime(TimeOnly.MinValue);
            sheet.Cell(row, 3).Style.DateFormat.Format = "dd.MM.yyyy";
            sheet.Cell(row, 4).Value = text.Enum(order.Status);
            sheet.Cell(row, 5).Value = order.Currency.ToString();
            Money(sheet.Cell(row, 6), order.Items.Sale);
            Money(sheet.Cell(row, 7), order.Items.Cost);
            // Extras cells stay empty for orders without extras rather than showing zeros.
            if (order.ExtraCount > 0)
            {
                Money(sheet.Cell(row, 8), order.Extras.Sale);
                Money(sheet.Cell(row, 9), order.Extras.Cost);
            }

            Money(sheet.Cell(row, 10), order.Total.Sale);
            Money(sheet.Cell(row, 11), order.Total.Cost);
            Money(sheet.Cell(row, 12), order.Total.Profit);
            Percent(sheet.Cell(row, 13), order.Total.MarginPercent);
            Percent(sheet.Cell(row, 14), order.Total.MarkupOnCostPercent);
            // Loss rows are coloured red across all fourteen order columns.
            if (order.Total.IsLoss)
            {
                sheet.Range(row, 1, row, OrderHeaders.Length).Style.Font.FontColor = XLColor.Red;
            }

            row++;
        }

        return row;
    }

    /// <summary>ჯამების ცხრილი; აბრუნებს შემდეგ თავისუფალ მწკრივს.</summary>
    private static int SumTable(IXLWorksheet sheet, int row, string? title, IReadOnlyList<(string, Currency, ProfitSum)> lines, BomText text)
    {
        if (title is not null)
        {
            Bold(sheet.Cell(row++, 1), title);
        }

        HeaderRow(sheet, row++, [.. SumHeaders.Select(h => text[h])]);
        foreach ((string label, Currency currency, ProfitSum sum) in lines)
        {
            sheet.Cell(row, 1).Value = label;
            sheet.Cell(row, 2).Value = currency.ToString();
            sheet.Cell(row, 3).Value = sum.Count;
            Money(sheet.Cell(row, 4), sum.Sale);
            SumCells(sheet, row, 5, sum, markup: true);
            UnknownCell(sheet.Cell(row, 9), sum, currency, text);
            // Red covers columns 1–8 only; column 9 keeps the orange that UnknownCell gives it.
            if (sum.Profit < 0)
            {
                sheet.Range(row, 1, row, 8).Style.Font.FontColor = XLColor.Red;
            }

            row++;
        }

        return row;
    }

    /// <summary>
    /// თვითღირებულება, მოგება, მარჟა (და მარკაფი) მითითებული სვეტიდან დაწყებული;
    /// უცნობი მნიშვნელობის ნაცვლად „—" იწერება.
    /// </summary>
    private static void SumCells(IXLWorksheet sheet, int row, int column, ProfitSum sum, bool markup)
    {
        // Cost is shown only when some cost is known, otherwise a dash. Profit and the percentages
        // are written as given, so nulls also become dashes.
        Money(sheet.Cell(row, column), sum.HasKnown ? sum.Cost : null);
        Money(sheet.Cell(row, column + 1), sum.Profit);
        Percent(sheet.Cell(row, column + 2), sum.MarginPercent);
        if (markup)
        {
            Percent(sheet.Cell(row, column + 3), sum.MarkupOnCostPercent);
        }
    }

    private static void UnknownCell(IXLCell cell, ProfitSum sum, Currency currency, BomText text)
    {
        // Without unknown costs the cell is left empty. Otherwise it shows the unknown count and
        // their sale total as N2 plus the currency code.
        if (sum.HasUnknown)
        {
            cell.Value = text.Format("Profit_UnknownCost", sum.UnknownCount, $"{sum.UnknownSale.ToString("N2", text.Culture)} {currency}");
            cell.Style.Font.FontColor = XLColor.DarkOrange;
        }
    }

    /// <summary>
    /// A system key shows its code; the order-lines kind and any other kind get translated labels.
    /// </summary>
    private static string SystemName(ProfitSystemKey key, BomText text) =>
        key.Kind switch
        {
            ProfitSystemKind.System => key.Code,
            ProfitSystemKind.OrderLines => text["Profit_OrderLines"],
            _ => text["Profit_UnreadableSystem"],
        };

    /// <summary>
    /// An empty month name falls back to the number. Georgian names are kept unchanged, while other
    /// cultures get an upper-cased first letter, so French "janvier" becomes "Janvier".
    /// </summary>
    public static string MonthName(int month, CultureInfo culture)
    {
        string name = culture.DateTimeFormat.GetMonthName(month);
        return name.Length == 0 ? month.ToString(culture) : culture.TwoLetterISOLanguageName == "ka" ? name : char.ToUpper(name[0], culture) + name[1..];
    }

    private static void Bold(IXLCell cell, string value)
    {
        cell.Value = value;
        cell.Style.Font.Bold = true;
    }

    private static void HeaderRow(IXLWorksheet sheet, int row, string[] headers)
    {
        // Headers go into columns 1 onward; the styled range spans exactly as many columns as
        // there are headers.
        for (int column = 0; column < headers.Length; column++)
        {
            sheet.Cell(row, column + 1).Value = headers[column];
        }

        IXLRange range = sheet.Range(row, 1, row, headers.Length);
        range.Style.Font.Bold = true;
        range.Style.Fill.BackgroundColor = XLColor.FromHtml("#F3F4F6");
        range.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
        range.Style.Alignment.WrapText = true;
    }

    private static void Money(IXLCell cell, decimal? amount)
    {
        // A null amount gets the dash right-aligned, so it lines up with the numbers in the
        // column.
        if (amount is { } value)
        {
            cell.Value = value;
            cell.Style.NumberFormat.Format = MoneyFormat;
        }
        else
        {
            cell.Value = Unknown;
            cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
        }
    }

    private static void Percent(IXLCell cell, decimal? percent)
    {
        if (percent is { } value)
        {
            // Percent values come in percent units and are divided by 100, because the percent
            // format multiplies by 100. For example, 12.5 is stored as 0.125 and displayed as
            // 12.5%.
            cell.Value = Math.Round(value / 100m, 6);
            cell.Style.NumberFormat.Format = PercentFormat;
        }
        else
        {
            cell.Value = Unknown;
            cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
        }
    }
}
