/*
 * Checks the profit report for one period. Each input pairs an order with its payments.
 * ProfitReport.Calculate dates orders by the chosen basis in the given time zone, sums sale
 * against cost per order, customer and system, and lists cancelled and undated orders, payments,
 * monthly totals and debts. Confirmed builds a frozen order with a 10 % markup and two items, one
 * of which has unreadable construction data.
 */
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Core.Pricing;
using RalraRa.Core.Profit;

namespace RalraRa.Tests.Core;

/// <summary>The profit report over a month, with payments and debts.</summary>
public class ProfitReportTests
{
    /// <summary>
    /// frozenAt is the freeze time that the Confirmed basis dates by. Null leaves the order
    /// undated.
    /// </summary>
    private static Order Confirmed(int id, string number, DateTime? frozenAt, OrderStatus status = OrderStatus.Confirmed)
    {
        var order = new Order
        {
            Id = id, Number = number, Status = status, MarkupPercent = 10m, IsPriceFrozen = true, PriceFrozenAtUtc = frozenAt,
            CustomerId = 1, Customer = new Customer { Id = 1, Name = "Nino" },
        };
        var window = new OrderItem { Quantity = 2, UnitMaterialPrice = 100m, UnitLabourPrice = 20m, IsPriceComplete = true };
        window.SetConstruction(CoreCatalog.Window());
        order.AddItem(window);
        // A position whose construction cannot be read is kept apart in the systems.
        order.AddItem(new OrderItem { Quantity = 1, UnitMaterialPrice = 80m, IsPriceComplete = true, ConstructionJson = "{" });
        // Totals are computed with VAT off, so sale and cost differ only by the markup.
        order.UpdateTotal(VatTerms.Off);
        return order;
    }

    /// <summary>
    /// Amount and OrderAmount are equal because the payment is already in the order's GEL.
    /// </summary>
    private static OrderPayment Payment(int orderId, decimal amount, int day) => new()
    {
        OrderId = orderId, Number = 1, Date = new DateOnly(2025, 3, day), Amount = amount, OrderAmount = amount, Currency = Currency.GEL,
    };

    [Fact]
    public void A_month_lists_dated_orders_their_profit_by_system_payments_and_debts()
    {
        var march = new DateTime(2025, 3, 5, 9, 0, 0, DateTimeKind.Utc);
        var a1 = Confirmed(1, "A1", march);
        var cancelled = Confirmed(2, "A2", march, OrderStatus.Cancelled);
        cancelled.CancelledAtUtc = march.AddDays(15);
        var undated = Confirmed(3, "A3", null);
        var april = Confirmed(4, "A4", march.AddMonths(1));
        var voided = Payment(1, 500m, 12);
        voided.VoidedAtUtc = march;

        // Only A1 falls in March. A2 is cancelled, A3 has no freeze time and A4 was frozen in
        // April. The voided 500 is listed but does not count.
        var report = ProfitReport.Calculate(
            [new(a1, [Payment(1, 100m, 10), voided]), new(cancelled, []), new(undated, []), new(april, [])],
            new ProfitReportOptions(ReportPeriod.Month(2025, 3), ProfitDateBasis.Confirmed, VatTerms.Off, TimeZoneInfo.Utc));

        // 2 × 120 + 80 at cost, sold with 10 % markup: 352, profit 32.
        var row = Assert.Single(report.Orders);
        Assert.Equal(("A1", new DateOnly(2025, 3, 5), 352m, 320m), (row.Number, row.Date, row.Total.Sale, row.Total.Cost!.Value));
        Assert.Equal(32m, Assert.Single(report.Totals).Sum.Profit);
        Assert.Equal(32m, Assert.Single(report.Customers).Sum.Profit);
        var systems = report.Systems.ToDictionary(s => s.System, s => s.Sum.Profit);
        // The window earns 10 % of 240, which is 24. The unreadable 80 line earns 8 and is grouped
        // under Unreadable.
        Assert.Equal(24m, systems[ProfitSystemKey.System("S70")]);
        Assert.Equal(8m, systems[ProfitSystemKey.Unreadable]);

        Assert.Equal("A2", Assert.Single(report.Cancelled).Number);
        Assert.Equal(["A3"], report.UndatedOrders);
        // Both of A1's payments are listed, the voided one included, yet the net is only the 100.
        Assert.Equal(2, report.Payments.Count);
        Assert.Equal(100m, report.PaymentTotals.Single(t => t.Method is null).Net);
        var month = Assert.Single(report.Months);
        Assert.Equal((new DateOnly(2025, 3, 1), 100m), (month.Month, month.PaymentsNet));
        var debt = Assert.Single(report.Debts);
        // 352 sold minus 100 paid leaves 252 owed.
        Assert.Equal(("A1", 252m), (debt.Number, debt.Remaining));
        Assert.Equal(252m, Assert.Single(report.DebtTotals).Remaining);
    }

    [Fact]
    public void The_completed_basis_dates_by_completion_and_an_unknown_cost_leaves_no_profit()
    {
        var order = Confirmed(1, "A1", new DateTime(2025, 2, 1, 0, 0, 0, DateTimeKind.Utc), OrderStatus.Completed);
        order.CompletedAtUtc = new DateTime(2025, 3, 31, 23, 30, 0, DateTimeKind.Utc);
        // An unpriced second item makes the order's cost unknown.
        order.Items[1].IsPriceComplete = false;
        // A fixed zone four hours ahead of UTC.
        var tbilisi = TimeZoneInfo.CreateCustomTimeZone("GET", TimeSpan.FromHours(4), "GET", "GET");

        var options = new ProfitReportOptions(ReportPeriod.Month(2025, 4), ProfitDateBasis.Completed, VatTerms.Off, tbilisi);
        var row = Assert.Single(ProfitReport.Calculate([new(order, [])], options).Orders);
        // 23:30 UTC on 31 March is already 1 April in the shop's zone.
        Assert.Equal(new DateOnly(2025, 4, 1), row.Date);
        Assert.Null(row.Total.Cost);
        // An unknown cost gives no profit instead of treating the cost as zero.
        Assert.Null(ProfitSum.Of([row.Total]).Profit);

        // In March the order is neither listed nor undated, because its completion falls on 1
        // April local time.
        var march = ProfitReport.Calculate([new(order, [])], options with { Period = ReportPeriod.Month(2025, 3) });
        Assert.Empty(march.Orders);
        Assert.Empty(march.UndatedOrders);
    }
}
