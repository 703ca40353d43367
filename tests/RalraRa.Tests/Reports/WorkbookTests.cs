/*
 * Writes each Excel report into a memory stream, reopens it with ClosedXML and checks the sheet
 * contents as text rows. Write runs a writer, rewinds the stream and loads the workbook. Rows
 * turns each used row into its formatted cell texts joined by " | ", leaving out empty cells. Data
 * comes from ReportData's two-window order and catalog plus one 150 GEL cash payment. The catalog
 * tests instead read a template back through CatalogWorkbook.Read and check its column widths.
 */
using ClosedXML.Excel;
using RalraRa.Core.Bom;
using RalraRa.Core.Catalog;
using RalraRa.Core.Catalog.Import;
using RalraRa.Core.Cutting;
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Core.Pricing;
using RalraRa.Core.Profit;
using RalraRa.Core.Snapshots;
using RalraRa.Reports.Bom;
using RalraRa.Reports.Cutting;
using RalraRa.Reports.Excel;
using RalraRa.Reports.Orders;
using RalraRa.Reports.Payments;
using RalraRa.Reports.Pdf;
using static RalraRa.Tests.Reports.ReportData;

namespace RalraRa.Tests.Reports;

/// <summary>The Excel workbooks open with ClosedXML and hold their data rows.</summary>
public class WorkbookTests
{
    private static XLWorkbook Write(Action<Stream> write)
    {
        var stream = new MemoryStream();
        write(stream);
        // Without rewinding, ClosedXML would start reading at the end of what was just written.
        stream.Position = 0;
        return new XLWorkbook(stream);
    }

    /// <summary>The shown text of each used row of the sheet.</summary>
    private static List<string> Rows(IXLWorksheet sheet) =>
        sheet.RowsUsed().Select(r => string.Join(" | ", r.CellsUsed().Select(c => c.GetFormattedString()))).ToList();

    private static OrderPayment Payment()
    {
        var payment = new OrderPayment { Number = 3 };
        payment.Apply(new PaymentInput(new DateOnly(2025, 3, 12), 150m, Currency.GEL, null, PaymentMethod.Cash, true, null), Currency.GEL);
        return payment;
    }

    [Fact]
    public void Bom_workbook_lists_each_material_and_the_priced_total()
    {
        // There are no exchange rates, and the target currency is GEL.
        var pricing = new BomPricing(new CurrencyConverter(new Dictionary<Currency, decimal>()), Currency.GEL);
        // The BOM of the first position, the 700 × 1400 window.
        var bom = BomCalculator.Calculate(Order().OrderedItems.First().ReadConstruction(), Catalog(), pricing);
        using var workbook = Write(s => BomWorkbook.Write(s, bom, new BomDocumentInfo("Window", ["Q-17"]), English, false));

        var rows = Rows(workbook.Worksheet(1));
        Assert.Contains(rows, r => r.StartsWith("Frame  left/right | F1 | F1 | W | 1406 |"));
        Assert.Contains(rows, r => r.StartsWith("Glass 1 | G4 | 4-16-4 | 416 × 1116 | 0.464 | 1 pcs"));
        Assert.Contains(rows, r => r.StartsWith("Sash 1 | HW-Handle | Handle part | 1 pcs"));
        // The total row must match the BOM total formatted with two decimals.
        Assert.Contains($"Total, GEL | {bom.Total.Amount:0.00}", rows);
    }

    [Fact]
    public void Cutting_workbook_has_the_summary_and_one_row_per_piece()
    {
        var order = Order();
        var jobs = PdfPosition.Load(order, OrderCatalog.For(order, Catalog()))
            .Select(p => new CutJob(order.Number, p.Position, p.Quantity, "S70", p.Bom!)).ToList();
        var plan = CuttingPlanner.Plan(jobs, (_, _) => new CuttingSettings(4m, 10m, 500m, [6000m]), []);
        using var workbook = Write(s => CuttingWorkbook.Write(s, plan, [order.Number], new DateTime(2025, 3, 11), English, false));

        Assert.Contains("Profile | F1 | W | 16 | 16.94 | 3 × 6000 | 0 | 18.00", string.Join("\n", Rows(workbook.Worksheet(1))));
        // The second sheet has one row per cut piece, each with a "Pos. " reference, so the count
        // equals the plan's piece total.
        Assert.Equal(plan.Totals.Pieces, Rows(workbook.Worksheet(2)).Count(r => r.Contains("Pos. ")));
    }

    [Fact]
    public void Order_workbook_holds_the_positions_and_totals()
    {
        var order = Order();
        using var workbook = Write(s => OrderWorkbook.Write(s, order, order.CalculateTotals(VatTerms.Off), "Windows Co", English, false));

        var rows = Rows(workbook.Worksheet(1));
        Assert.Contains("Customer: Nino Beridze", rows);
        // Two pieces at 101.00 make 202.00, and 202.00 + 204.00 gives the 406.00 total with VAT
        // off.
        Assert.Contains("1 | Room 1 | 700 × 1400 | 2 | 101.00 | 202.00", rows);
        Assert.Contains("2 | Room 2 | 710 × 1400 | 2 | 102.00 | 204.00", rows);
        Assert.Contains("Total | 406.00", rows);
    }

    [Fact]
    public void Payment_report_workbook_holds_each_payment_and_the_totals()
    {
        var row = new PaymentReportRow(Payment(), "Q-17", "Nino Beridze", Currency.GEL, OrderStatus.Confirmed);
        using var workbook = Write(s => PaymentReportWorkbook.Write(s, [row], new DateOnly(2025, 3, 1), new DateOnly(2025, 3, 31), "Windows Co", English, false));

        var rows = Rows(workbook.Worksheet(1));
        Assert.Contains(rows, r => r.EndsWith("| Q-17/3 | Q-17 | Nino Beridze | Cash | Yes | 150.00 | GEL | 150.00 | GEL"));
        // The per-currency summary row over all methods counts the one payment of 150.00.
        Assert.Contains("GEL | All methods | 1 | 150.00 | 0.00 | 150.00", rows);
    }

    [Fact]
    public void Profit_report_workbook_holds_the_order_its_debt_and_the_demo_mark()
    {
        var order = Order();
        order.Status = OrderStatus.Confirmed;
        order.IsPriceFrozen = true;
        order.PriceFrozenAtUtc = new DateTime(2025, 3, 5, 9, 0, 0, DateTimeKind.Utc);
        order.MarkupPercent = 10m;
        order.UpdateTotal(VatTerms.Off);
        // The only timestamp set on the order is 5 March 09:00 UTC. It appears as 05.03.2025 and
        // falls in the March 2025 period, with no day shift in the UTC zone.
        var report = ProfitReport.Calculate([new(order, [Payment()])],
            new ProfitReportOptions(ReportPeriod.Month(2025, 3), ProfitDateBasis.Confirmed, VatTerms.Off, TimeZoneInfo.Utc));
        using var workbook = Write(s => ProfitReportWorkbook.Write(s, report, "Windows Co", English, demo: true));

        var orders = Rows(workbook.Worksheet(1));
        // demo: true makes the DEMO mark the first row of the first sheet.
        Assert.Equal("DEMO", orders[0]);
        // 406 at cost, sold with 10 % markup.
        Assert.Contains(orders, r => r.StartsWith("Q-17 | Nino Beridze | 05.03.2025 | Confirmed | GEL | 446.60 | 406.00 |"));
        var debts = Rows(workbook.Worksheets.Last());
        // The debt on the last sheet is 446.60 sold minus 150.00 paid, which is 296.60.
        Assert.Contains("Q-17 | Nino Beridze | Confirmed | GEL | 446.60 | 150.00 | 296.60", debts);
    }

    [Fact]
    public void Catalog_template_round_trips_through_the_import_reader()
    {
        // One row of each export kind, so every part the reader parses holds data.
        var data = new CatalogExportData(
            [new ProfileExportRow("S70", "F1", "Frame 60", ProfileRole.Frame, 60m, 70m, 1.2m, 10.5m, Currency.GEL, PriceUnit.PerMetre, "R1", true)],
            [new PriceExportRow(PriceTargetType.Glass, "", "G4", "4-16-4", 50m, Currency.USD, null)],
            ["S70"], ["R1"],
            [new GlazingExportRow("S70", 20m, 30m, "B1", "GI", null)]);
        var stream = new MemoryStream();
        CatalogWorkbook.WriteTemplate(stream, data, English);
        stream.Position = 0;

        var rows = CatalogWorkbook.Read(stream);
        Assert.Empty(rows.Errors);
        var profile = Assert.Single(rows.Profiles);
        // The reader returns cell texts: the role by name, decimals without trailing zeros and
        // true as "1".
        Assert.Equal(("S70", "F1", "Frame 60", "Frame", "60", "10.5", "GEL", "PerMetre", "R1", "1"),
            (profile.SystemCode, profile.Code, profile.Name, profile.Role, profile.FaceWidthMm, profile.Price, profile.Currency, profile.PriceUnit, profile.ReinforcementCode, profile.IsDefault));
        var price = Assert.Single(rows.Prices);
        Assert.Equal(("Glass", "G4", "50", "USD"), (price.Type, price.Code, price.Price, price.Currency));
        var glazing = Assert.Single(rows.Glazing!);
        Assert.Equal(("S70", "20", "30", "B1", "GI"), (glazing.SystemCode, glazing.FromMm, glazing.ToMm, glazing.BeadCode, glazing.InnerGasketCode));
    }

    [Fact]
    public void Catalog_template_columns_fit_every_row_and_are_capped_at_200()
    {
        // A 300-character name in the first row and a long code in row 251.
        var prices = Enumerable.Range(0, 250).Select(i => new PriceExportRow(PriceTargetType.Glass, "",
            i == 249 ? new string('G', 60) : "G4", i == 0 ? new string('N', 300) : "4-16-4", 50m, Currency.GEL, null)).ToList();
        // Only price rows are written, and the profile and glazing lists stay empty.
        using var workbook = Write(s => CatalogWorkbook.WriteTemplate(s, new CatalogExportData([], prices, ["S70"], []), English));

        var sheet = workbook.Worksheet(2);
        // The 300-character name is held at the 200 cap. Column 3 widens past 50 only because of
        // the 60-character code in the last row, so widths are taken from all rows, not just the
        // first.
        Assert.Equal(200d, sheet.Column(7).Width);
        Assert.True(sheet.Column(3).Width > 50d);
    }
}
