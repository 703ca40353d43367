/*
 * Renders each order document to PDF bytes through its Generate method, reads the text back page
 * by page with ReportData.Pages and asserts on words in that text. The two-position order covers
 * the quote, receipt and cutting card. A thirty-position order, with its catalog and positions
 * built once and shared, drives the documents that must break across pages. The context's licensee
 * decides the DEMO mark: the default licensee leaves it out, and a null licensee puts it in.
 */
using RalraRa.Core.Cutting;
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Core.Pricing;
using RalraRa.Core.Snapshots;
using RalraRa.Reports.Pdf;
using RalraRa.Reports.Pdf.Cutting;
using RalraRa.Reports.Pdf.Payments;
using RalraRa.Reports.Pdf.Quote;
using RalraRa.Reports.Pdf.Shop;
using static RalraRa.Tests.Reports.ReportData;

namespace RalraRa.Tests.Reports;

/// <summary>Each PDF document of an order, laid out by the QuestPDF stand-in and read back.</summary>
public class PdfDocumentTests
{
    // Thirty positions: the glass table and the sketch rows run over several pages.
    private static readonly Order Big = Order(30);
    private static readonly OrderCatalog BigCatalog = OrderCatalog.For(Big, Catalog());
    /// <summary>
    /// Loaded once and shared by the glass, hardware and positions tests.
    /// </summary>
    private static readonly IReadOnlyList<PdfPosition> BigPositions = PdfPosition.Load(Big, BigCatalog);

    [Fact]
    public void Quote_prints_customer_positions_prices_and_no_demo_mark_when_licensed()
    {
        var order = Order();
        var model = QuoteModel.Build(order, OrderCatalog.For(order, Catalog()), VatTerms.Off, English);
        var text = string.Join(" ", Pages(QuoteDocument.Generate(model, Context())));

        Assert.Contains("Quote No. Q-17", text);
        Assert.Contains("Nino Beridze", text);
        Assert.Contains("Size: 710 × 1400 mm", text);
        // Unit price and line total of both positions (quantity 2), then the order total.
        Assert.All(new[] { "101.00", "202.00", "102.00", "204.00", "406.00 GEL" }, figure => Assert.Contains(figure, text));
        Assert.DoesNotContain("DEMO", text);
    }

    [Fact]
    public void Receipt_prints_payment_and_balance_and_a_trial_receipt_carries_the_demo_mark()
    {
        var order = Order();
        var payment = new OrderPayment { Number = 3 };
        // A 150 GEL cash payment against a 400 total, so the receipt must show 400 − 150 = 250
        // remaining.
        payment.Apply(new PaymentInput(new DateOnly(2025, 3, 12), 150m, Currency.GEL, null, PaymentMethod.Cash, true, null), Currency.GEL);
        var model = new PaymentReceiptModel(payment, order, PaymentBalance.Of(OrderStatus.Confirmed, 400m, [payment]));

        // Assert.Single also requires the receipt to fit on one page.
        var text = Assert.Single(Pages(PaymentReceiptDocument.Generate(model, Context(licensee: null))));
        // The receipt number joins the order number Q-17 and payment number 3.
        Assert.Contains("Receipt No. Q-17/3", text);
        Assert.Contains("Nino Beridze", text);
        Assert.Contains("150.00 GEL", text);
        Assert.Contains("Remaining 250.00 GEL", text);
        Assert.Contains("DEMO", text);
    }

    [Fact]
    public void Cutting_card_lists_each_bar_with_its_pieces_and_ends_with_the_summary_page()
    {
        var order = Order();
        var jobs = PdfPosition.Load(order, OrderCatalog.For(order, Catalog()))
            .Select(p => new CutJob(order.Number, p.Position, p.Quantity, "S70", p.Bom!)).ToList();
        var plan = CuttingPlanner.Plan(jobs, (_, _) => new CuttingSettings(4m, 10m, 500m, [6000m]), []);

        var pages = Pages(CuttingCardDocument.Generate(new CuttingCardModel(plan, [order.Number]), Context()));
        Assert.Contains("Orders: Q-17", pages[0]);
        // Frame sides of the 700 × 1400 and 710 × 1400 windows.
        Assert.All(new[] { "706", "716", "1406" }, length => Assert.Contains(length, pages[0]));
        Assert.StartsWith("Windows Co Cutting card Summary", pages[^1]);
        Assert.Contains($"pieces {plan.Totals.Pieces}", pages[^1]);
    }

    [Fact]
    public void Glass_order_table_runs_on_over_a_second_page_under_its_header()
    {
        var pages = Pages(GlassOrderDocument.Generate(Big, BigPositions, BigCatalog, Context()));

        // Thirty positions spill onto exactly one extra page, and the table header repeats there.
        Assert.Equal(2, pages.Length);
        Assert.Contains("Order No. Q-17 · Nino Beridze", pages[0]);
        Assert.Contains("Pos. 1, field 1 416 1116 2", pages[0]);
        Assert.Contains("Glass formula Position / field", pages[1]);
        // Position 30 is 290 mm wider than position 1, and its pane is 706 against 416, also 290
        // more. The trailing 2 is the position quantity.
        Assert.Contains("Pos. 30, field 1 706 1116 2", pages[1]);
        Assert.DoesNotContain("Pos. 30,", pages[0]);
        // 30 positions × 2 panes.
        Assert.Contains("Total 60", pages[1]);
    }

    [Fact]
    public void Hardware_list_sums_each_part_over_the_positions()
    {
        var text = string.Join(" ", Pages(HardwareListDocument.Generate(Big, BigPositions, Context())));

        Assert.Contains("Order No. Q-17 · Nino Beridze", text);
        // 60 = 30 positions × quantity 2, which is one handle and one tilt-turn set per window.
        Assert.Contains("HW-Handle Handle part pcs 60", text);
        Assert.Contains("HW-TiltTurnSet TiltTurnSet part pcs 60", text);
    }

    [Fact]
    public void Positions_sheet_splits_the_sketches_over_pages_and_totals_them_on_the_last()
    {
        var pages = Pages(PositionsSheetDocument.Generate(Big, BigPositions, Context()));

        Assert.True(pages.Length > 2);
        Assert.Contains("Order No. Q-17 · Nino Beridze", pages[0]);
        var positions = string.Join(" ", pages);
        Assert.All(Enumerable.Range(1, 30), n => Assert.Contains($"Position {n} Room {n}", positions));
        // The last window is 700 + 29 × 10 = 990 mm wide, and the total of 60 pieces appears only
        // on the last page.
        Assert.Contains("990 × 1400 mm", pages[^1]);
        Assert.Contains("Total: 60 pcs", pages[^1]);
        Assert.DoesNotContain("Total: 60 pcs", pages[^2]);
    }
}
