/*
 * Writes and reads the catalog import workbook. WriteTemplate fills three localized sheets for
 * profiles, prices and glazing from export data. A very hidden lists sheet holds the values behind
 * in-cell dropdown validations. Read finds the same sheets by any supported localized name or the
 * raw enum name, reads non-blank rows as trimmed text cells by fixed column position, and returns
 * them in CatalogWorkbookRows. The column order written here must match the indexes the Read
 * lambdas use, or values land in the wrong fields.
 */
using System.Globalization;
using ClosedXML.Excel;
using RalraRa.Core.Catalog;
using RalraRa.Core.Catalog.Import;
using RalraRa.Core.Common;
using RalraRa.Core.Pricing;
using RalraRa.Localization;

namespace RalraRa.Reports.Excel;

public static class CatalogWorkbook
{
    /// <summary>
    /// Not localized, and Read never looks for it, so it is never imported.
    /// </summary>
    private const string ListsSheetName = "_lists";
    /// <summary>
    /// Dropdowns cover sheet rows 2 to 2000 whatever the data count; rows below that get no
    /// validation.
    /// </summary>
    private const int ValidationRows = 2000;

    public static void WriteTemplate(Stream output, CatalogExportData data, CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(output);
        ArgumentNullException.ThrowIfNull(data);
        ArgumentNullException.ThrowIfNull(culture);

        using var workbook = GarravioWorkbook.Create();
        var profiles = workbook.Worksheets.Add(SheetName(ImportSheet.Profiles, culture));
        var prices = workbook.Worksheets.Add(SheetName(ImportSheet.Prices, culture));
        var glazing = workbook.Worksheets.Add(SheetName(ImportSheet.Glazing, culture));
        var lists = workbook.Worksheets.Add(ListsSheetName);
        // VeryHidden keeps the sheet out of Excel's normal unhide menu, so users do not edit the
        // dropdown sources.
        lists.Visibility = XLWorksheetVisibility.VeryHidden;

        // Each list gets its own column, 1 to 7, on the lists sheet. An empty list returns null,
        // and its column then gets no validation.
        var roleList = WriteList(lists, 1, Enum.GetNames<ProfileRole>());
        var currencyList = WriteList(lists, 2, Enum.GetNames<Currency>());
        var unitList = WriteList(lists, 3, Enum.GetNames<PriceUnit>());
        var priceTypeList = WriteList(lists, 4, Enum.GetNames<PriceTargetType>());
        var systemList = WriteList(lists, 5, data.SystemCodes);
        var reinforcementList = WriteList(lists, 6, data.ReinforcementCodes);
        // IsDefault is marked by "1" and left blank for false, which IgnoreBlanks accepts.
        var booleanList = WriteList(lists, 7, ["1"]);

        WriteHeader(profiles, CatalogImportColumns.Profiles, culture);
        // Row 1 holds headers, so data starts at row 2, matching where ReadRows begins.
        var row = 2;
        foreach (var profile in data.Profiles)
        {
            profiles.Cell(row, 1).Value = profile.SystemCode;
            profiles.Cell(row, 2).Value = profile.Code;
            profiles.Cell(row, 3).Value = profile.Name;
            profiles.Cell(row, 4).Value = profile.Role.ToString();
            profiles.Cell(row, 5).Value = profile.FaceWidthMm;
            profiles.Cell(row, 6).Value = profile.DepthMm;
            profiles.Cell(row, 7).Value = profile.WeightKgPerM;
            profiles.Cell(row, 8).Value = profile.Price;
            profiles.Cell(row, 9).Value = profile.Currency.ToString();
            profiles.Cell(row, 10).Value = profile.PriceUnit.ToString();
            profiles.Cell(row, 11).Value = profile.ReinforcementCode ?? string.Empty;
            profiles.Cell(row, 12).Value = profile.IsDefault ? "1" : string.Empty;
            row++;
        }
        AddListValidation(profiles, 1, systemList);
        AddListValidation(profiles, 4, roleList);
        AddListValidation(profiles, 9, currencyList);
        AddListValidation(profiles, 10, unitList);
        AddListValidation(profiles, 11, reinforcementList);
        AddListValidation(profiles, 12, booleanList);
        Finish(profiles);

        // An extra grey NameInfo column follows the import columns. The price read lambda uses
        // only the first six cells, so the name in column 7 is shown for information and never
        // imported.
        WriteHeader(prices, [.. CatalogImportColumns.Prices, "NameInfo"], culture);
        row = 2;
        foreach (var price in data.Prices)
        {
            prices.Cell(row, 1).Value = price.Type.ToString();
            prices.Cell(row, 2).Value = price.SystemCode ?? string.Empty;
            prices.Cell(row, 3).Value = price.Code;
            prices.Cell(row, 4).Value = price.Price;
            prices.Cell(row, 5).Value = price.Currency.ToString();
            prices.Cell(row, 6).Value = price.PriceUnit?.ToString() ?? string.Empty;
            prices.Cell(row, 7).Value = price.Name;
            prices.Cell(row, 7).Style.Font.FontColor = XLColor.Gray;
            row++;
        }
        AddListValidation(prices, 1, priceTypeList);
        AddListValidation(prices, 2, systemList);
        AddListValidation(prices, 5, currencyList);
        AddListValidation(prices, 6, unitList);
        Finish(prices);

        WriteHeader(glazing, CatalogImportColumns.Glazing, culture);
        row = 2;
        // Null glazing data is treated as empty, leaving only the header row.
        foreach (var segment in data.Glazing ?? [])
        {
            glazing.Cell(row, 1).Value = segment.SystemCode;
            glazing.Cell(row, 2).Value = segment.FromMm;
            glazing.Cell(row, 3).Value = segment.ToMm;
            glazing.Cell(row, 4).Value = segment.BeadCode ?? string.Empty;
            glazing.Cell(row, 5).Value = segment.InnerGasketCode ?? string.Empty;
            glazing.Cell(row, 6).Value = segment.OuterGasketCode ?? string.Empty;
            row++;
        }
        AddListValidation(glazing, 1, systemList);
        Finish(glazing);

        // The profiles sheet is the tab shown when the file is opened.
        profiles.SetTabActive();
        workbook.SaveAs(output);
    }

    public static CatalogWorkbookRows Read(Stream input)
    {
        ArgumentNullException.ThrowIfNull(input);
        using var workbook = new XLWorkbook(input);
        var errors = new List<ImportError>();

        var profilesSheet = FindSheet(workbook, ImportSheet.Profiles);
        var pricesSheet = FindSheet(workbook, ImportSheet.Prices);
        var glazingSheet = FindSheet(workbook, ImportSheet.Glazing);
        // The workbook-level error is raised only when none of the three sheets is found; a single
        // missing sheet just yields an empty list. It uses row 0 and an empty column.
        if (profilesSheet is null && pricesSheet is null && glazingSheet is null)
            errors.Add(new ImportError(ImportSheet.Profiles, 0, string.Empty, "Import_Err_NoSheets", null));
        // Without a recognized IsDefault header in column 12, every profile gets an empty default
        // value even if that column is filled.
        var hasDefaultColumn = profilesSheet is not null && IsHeader(profilesSheet.Cell(1, 12), "IsDefault");
        var profiles = profilesSheet is null ? [] : ReadRows(profilesSheet, CatalogImportColumns.Profiles.Count,
            (r, c) => new ProfileImportRow(r, c[0], c[1], c[2], c[3], c[4], c[5], c[6], c[7], c[8], c[9], c[10], hasDefaultColumn ? c[11] : string.Empty));
        var prices = pricesSheet is null ? [] : ReadRows(pricesSheet, CatalogImportColumns.Prices.Count,
            (r, c) => new PriceImportRow(r, c[0], c[1], c[2], c[3], c[4], c[5]));
        var glazing = glazingSheet is null ? [] : ReadRows(glazingSheet, CatalogImportColumns.Glazing.Count,
            (r, c) => new GlazingImportRow(r, c[0], c[1], c[2], c[3], c[4], c[5]));
        return new CatalogWorkbookRows(profiles, prices, errors, glazing);
    }

    /// <summary>
    /// Falls back to the enum name when no resource exists for the culture.
    /// </summary>
    public static string SheetName(ImportSheet sheet, CultureInfo culture)
        => Strings.ResourceManager.GetString("Excel_Sheet_" + sheet, culture) ?? sheet.ToString();

    // Aliasy ve všech podporovaných jazycích; surový název sloupce zůstává platný vždy.
    private static bool IsHeader(IXLCell cell, string column)
        => AppLanguages.All
            .Select(code => Strings.ResourceManager.GetString("Excel_Col_" + column, CultureInfo.GetCultureInfo(code))!)
            .Append(column).Contains(CellText(cell), StringComparer.OrdinalIgnoreCase);

    private static IXLWorksheet? FindSheet(XLWorkbook workbook, ImportSheet sheet)
    {
        // Candidate names are the localized sheet names for every app language plus the enum name,
        // compared case-insensitively against trimmed worksheet names. The first matching
        // worksheet in workbook order wins.
        var names = AppLanguages.All.Select(code => SheetName(sheet, CultureInfo.GetCultureInfo(code)))
            .Append(sheet.ToString()).ToHashSet(StringComparer.OrdinalIgnoreCase);
        return workbook.Worksheets.FirstOrDefault(ws => names.Contains(ws.Name.Trim()));
    }

    private static List<T> ReadRows<T>(IXLWorksheet sheet, int columnCount, Func<int, string[], T> create)
    {
        var rows = new List<T>();
        // An empty sheet has no used row, so last falls back to 1 and the loop does not run.
        // Scanning runs to the last row used in any column.
        var last = sheet.LastRowUsed()?.RowNumber() ?? 1;
        for (var row = 2; row <= last; row++)
        {
            // Only the first columnCount columns are read; anything further right is ignored. The
            // factory receives the 1-based sheet row number.
            var cells = new string[columnCount];
            for (var column = 0; column < columnCount; column++)
                cells[column] = CellText(sheet.Cell(row, column + 1));
            // Zcela prázdný řádek se přeskočí.
            if (cells.Any(value => !string.IsNullOrWhiteSpace(value)))
                rows.Add(create(row, cells));
        }
        return rows;
    }

    private static string CellText(IXLCell cell)
    {
        // Every cell type is normalized to invariant text: text is trimmed, numbers go through
        // DecimalParser.Format, dates use the sortable "s" pattern, and time spans use the
        // constant "c" pattern.
        var value = cell.Value;
        return value.Type switch
        {
            XLDataType.Blank => string.Empty,
            XLDataType.Text => value.GetText().Trim(),
            XLDataType.Number => DecimalParser.Format((decimal)value.GetNumber()),
            XLDataType.Boolean => value.GetBoolean().ToString(CultureInfo.InvariantCulture),
            XLDataType.DateTime => value.GetDateTime().ToString("s", CultureInfo.InvariantCulture),
            XLDataType.TimeSpan => value.GetTimeSpan().ToString("c", CultureInfo.InvariantCulture),
            _ => value.ToString(CultureInfo.InvariantCulture)
        };
    }

    private static void WriteHeader(IXLWorksheet sheet, IReadOnlyList<string> columns, CultureInfo culture)
    {
        for (var index = 0; index < columns.Count; index++)
        {
            var cell = sheet.Cell(1, index + 1);
            // The localized label is used when the resource exists, otherwise the raw column key.
            cell.Value = Strings.ResourceManager.GetString("Excel_Col_" + columns[index], culture) ?? columns[index];
            cell.Style.Font.Bold = true;
            cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#E5E7EB");
        }
    }

    private static IXLRange? WriteList(IXLWorksheet lists, int column, IReadOnlyList<string> values)
    {
        if (values.Count == 0)
            return null;
        for (var row = 0; row < values.Count; row++)
            lists.Cell(row + 1, column).Value = values[row];
        // Returns a range that covers exactly the written values: three values in column 2 give
        // B1:B3.
        return lists.Range(1, column, values.Count, column);
    }

    private static void AddListValidation(IXLWorksheet sheet, int column, IXLRange? list)
    {
        if (list is null)
            return;
        var validation = sheet.Range(2, column, ValidationRows, column).CreateDataValidation();
        validation.IgnoreBlanks = true;
        // The second argument turns on the in-cell dropdown.
        validation.List(list, true);
    }

    private static void Finish(IXLWorksheet sheet)
    {
        // The frozen header row stays visible while scrolling.
        sheet.SheetView.FreezeRows(1);
        // Column widths fit their contents, kept between 1 and 200.
        _ = sheet.Columns().AdjustToContents(1d, 200d);
    }
}
