using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Core.Pricing;

namespace RalraRa.Core.Profit;

/// <summary>
/// The profit report: margins per order then rolled up over the date range.
///
/// Profit is computed in each document's OWN currency and never converted, so
/// every rollup comes back once per currency. Month boundaries are placed in
/// the shop's time zone.
///
/// Pure: nothing here touches a database or a clock.
/// </summary>
public static class ProfitReport
{
    /// <summary>
    /// Seed for the aggregates below, so an order with no items or no extras sums to zero instead
    /// of throwing on an empty sequence.
    /// </summary>
    private static readonly ProfitLine None = new(0m, 0m);

    /// <summary>The shop's calendar day for an instant, in the shop's zone.</summary>
    public static DateOnly LocalDay(DateTime utc, TimeZoneInfo zone) =>
        DateOnly.FromDateTime(
            TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), zone));

    /// <summary>
    /// The whole report over a period: each order dated by the basis (the day its price froze, or
    /// the day it was completed) and lying in the period becomes a row, cancelled ones apart; an
    /// order the basis should date but that carries no such day is listed as undated. Payments are
    /// those received in the period, debts those open at its last day.
    /// </summary>
    public static ProfitReportResult Calculate(IEnumerable<ProfitReportOrder> orders, ProfitReportOptions options)
    {
        ArgumentNullException.ThrowIfNull(orders);
        ArgumentNullException.ThrowIfNull(options);
        var all = orders.ToList();
        var period = options.Period;
        var rows = new List<ProfitReportRow>();
        var cancelled = new List<ProfitReportRow>();
        var undated = new List<string>();
        foreach (var order in all.Select(o => o.Order))
        {
            DateTime? at = options.Basis == ProfitDateBasis.Completed ? order.CompletedAtUtc : order.PriceFrozenAtUtc;
            if (at is null)
            {
                // A completed order always passed confirmation, so either basis expects its day.
                var expected = options.Basis == ProfitDateBasis.Completed
                    ? order.Status == OrderStatus.Completed
                    : order.Status is OrderStatus.Confirmed or OrderStatus.InProduction or OrderStatus.Completed;
                if (expected) undated.Add(order.Number);
                continue;
            }
            var day = LocalDay(at.Value, options.TimeZone);
            if (!period.Contains(day)) continue;
            (order.Status == OrderStatus.Cancelled ? cancelled : rows).Add(Row(order, day, options.CurrentVat));
        }
        rows = Sorted(rows);
        cancelled = Sorted(cancelled);

        var payments = all
            .SelectMany(o => o.Payments.Select(p => new PaymentReportRow(
                p, o.Order.Number, o.Order.Customer?.Name ?? string.Empty, o.Order.Currency, o.Order.Status)))
            .Where(p => period.Contains(p.Payment.Date))
            .OrderBy(p => p.Payment.Date).ThenBy(p => p.OrderNumber, StringComparer.Ordinal).ThenBy(p => p.Payment.Number)
            .ToList();
        var debts = Debts(all, period.To, options.TimeZone);

        return new ProfitReportResult(
            period,
            options.Basis,
            rows,
            CurrencyTotals(rows),
            rows.GroupBy(r => (r.CustomerId, r.CustomerName, r.Currency))
                .Select(g => new ProfitCustomerTotal(g.Key.CustomerId, g.Key.CustomerName, g.Key.Currency, ProfitSum.Of(g.Select(r => r.Total))))
                .OrderBy(c => c.Currency).ThenBy(c => c.CustomerName, StringComparer.CurrentCulture).ToList(),
            rows.SelectMany(r => r.Systems.Select(s => (r.Currency, Part: s)))
                .GroupBy(x => (x.Part.System, x.Currency))
                .Select(g => new ProfitSystemTotal(g.Key.System, g.Key.Currency, ProfitSum.Of(g.Select(x => x.Part.Line))))
                .OrderBy(s => s.Currency).ThenBy(s => s.System.Kind).ThenBy(s => s.System.Code, StringComparer.Ordinal).ToList(),
            cancelled,
            CurrencyTotals(cancelled),
            undated.Order(StringComparer.Ordinal).ToList(),
            Months(period, rows, payments),
            payments,
            PaymentReport.Totals(payments.Select(p => p.Payment)),
            debts,
            debts.GroupBy(d => d.Currency).Select(g => new ProfitDebtTotal(g.Key, g.Sum(d => d.Remaining), g.Count())).ToList());
    }

    /// <summary>
    /// One order → one row: its items and extras totals, then the profit split
    /// again by the system of each line. A line's extras fold into that line;
    /// a line whose construction cannot be read goes under
    /// <see cref="ProfitSystemKey.Unreadable"/>, and extras not matched to a
    /// line go under <see cref="ProfitSystemKey.OrderLines"/>.
    /// </summary>
    public static ProfitReportRow Row(Order order, DateOnly day, VatTerms currentVat)
    {
        ArgumentNullException.ThrowIfNull(order);

        // Profit is worked out from the totals computed against the VAT terms passed in, not from
        // stored totals.
        var totals = order.CalculateTotals(currentVat);
        var profit = OrderProfit.Calculate(order, totals);

        // Which system each order line belongs to, by the construction it sells.
        var lines = order.OrderedItems.ToList();
        // Each order line yields one part, with its own extras folded into it before grouping by
        // system.
        var parts = new List<ProfitSystemPart>();
        // Cursor into the flat extras list; lines consume extras in order, one per entry in their
        // Extras.
        var index = 0;
        for (var i = 0; i < lines.Count; i++)
        {
            // Assumes profit.Items lines up one-to-one with OrderedItems by position.
            var line = profit.Items[i];
            foreach (var _ in lines[i].Extras)
            {
                // Example: line 0 with 2 extras takes Extras[0] and [1], line 1 with 1 extra takes
                // Extras[2].
                line = Combine(line, profit.Extras[index++]);
            }

            parts.Add(new ProfitSystemPart(SystemOf(lines[i]), line));
        }

        // Extras not matched to any line still land somewhere shown.
        if (index < profit.Extras.Count)
        {
            // The Aggregate without a seed is safe here because the guard ensures at least one
            // leftover extra.
            parts.Add(new ProfitSystemPart(
                ProfitSystemKey.OrderLines,
                profit.Extras.Skip(index).Aggregate(Combine)));
        }

        // Several lines on the same system merge into one part; a null cost on any of them makes
        // the merged cost unknown.
        var systems = parts
            .GroupBy(p => p.System)
            .Select(g => new ProfitSystemPart(
                g.Key,
                g.Select(p => p.Line).Aggregate(Combine)))
            .ToList();

        // Extras total over all extras, matched to a line or not, so it can differ from summing
        // system parts by source.
        var extras = profit.Extras.Aggregate(None, Combine);

        return new ProfitReportRow(
            order.Id,
            order.Number,
            order.CustomerId,
            order.Customer?.Name ?? string.Empty,
            day,
            order.Currency,
            order.Status,
            profit.Items.Aggregate(None, Combine),
            extras,
            profit.Total,
            profit.Extras.Count,
            systems);
    }

    /// <summary>Adds two lines; the cost is unknown when either cost is.</summary>
    private static ProfitLine Combine(ProfitLine a, ProfitLine b) =>
        new(a.Sale + b.Sale, a.Cost is null || b.Cost is null ? null : a.Cost + b.Cost);

    private static ProfitSystemKey SystemOf(OrderItem item)
    {
        try
        {
            // One unreadable construction must not fail the whole report, so the format error is
            // caught and the line is shown separately.
            return ProfitSystemKey.System(item.ReadConstruction().SystemCode);
        }
        catch (Constructions.ConstructionFormatException)
        {
            return ProfitSystemKey.Unreadable;
        }
    }

    /// <summary>Rows by date, then by order number.</summary>
    private static List<ProfitReportRow> Sorted(IEnumerable<ProfitReportRow> rows) =>
        rows.OrderBy(r => r.Date).ThenBy(r => r.Number, StringComparer.Ordinal).ToList();

    private static List<ProfitCurrencyTotal> CurrencyTotals(IEnumerable<ProfitReportRow> rows) =>
        rows.GroupBy(r => r.Currency)
            .OrderBy(g => g.Key)
            .Select(g => new ProfitCurrencyTotal(g.Key, ProfitSum.Of(g.Select(r => r.Total))))
            .ToList();

    private static List<ProfitMonth> Months(
        ReportPeriod period,
        IReadOnlyList<ProfitReportRow> rows,
        IReadOnlyList<PaymentReportRow> payments)
    {
        // Only payments flagged as counting enter the monthly received amount.
        var counted = payments.Where(p => p.Payment.Counts).Select(p => p.Payment).ToList();
        // A currency with payments but no orders in range still gets its months, with zero profit.
        var currencies = rows.Select(r => r.Currency)
            .Concat(counted.Select(p => p.Currency))
            .Distinct()
            .Order()
            .ToList();

        var months = new List<ProfitMonth>();
        foreach (var currency in currencies)
        {
            foreach (var month in period.Months())
            {
                // Compares local days already computed in the shop's zone, so month edges follow
                // that zone.
                bool InMonth(DateOnly day) =>
                    day.Year == month.Year && day.Month == month.Month;

                // Every currency gets a row for every month in the period, even when both sums are
                // zero.
                months.Add(new ProfitMonth(
                    month,
                    currency,
                    ProfitSum.Of(rows.Where(r => r.Currency == currency && InMonth(r.Date)).Select(r => r.Total)),
                    counted.Where(p => p.Currency == currency && InMonth(p.Date)).Sum(p => p.Amount)));
            }
        }

        return months;
    }

    /// <summary>
    /// Every formed order the shop is still owed on at <paramref name="end"/>.
    ///
    /// *Formed* means its price froze on a local day no later than
    /// <paramref name="end"/>. An order counts when its status is due, or when
    /// it was cancelled only after <paramref name="end"/>. It is owed on when
    /// its total exceeds the counted payments made up to <paramref name="end"/>.
    /// </summary>
    private static List<ProfitDebtRow> Debts(
        IEnumerable<ProfitReportOrder> orders,
        DateOnly end,
        TimeZoneInfo zone)
    {
        var rows = new List<ProfitDebtRow>();
        foreach (var (order, payments) in orders
            .Where(o => o.Order.PriceFrozenAtUtc is not null)
            .Where(o => LocalDay(o.Order.PriceFrozenAtUtc!.Value, zone) <= end))
        {
            // An order cancelled after the cut-off was still due on that day, so it counts as of
            // end.
            var counts = CustomerBalance.CountsAsDue(order.Status)
                || (order.Status == OrderStatus.Cancelled
                    && order.CancelledAtUtc is { } cancelled
                    && LocalDay(cancelled, zone) > end);

            // OrderAmount is the payment in the order's own currency; Amount
            // stays in the currency the customer paid in.
            var paid = payments
                .Where(p => p.Counts && p.Date <= end)
                .Sum(p => p.OrderAmount);

            // Example: total 1000, payments 300 and 200 by end gives remaining 500, so it is
            // listed; overpaid or fully paid orders are skipped.
            var remaining = order.TotalAmount - paid;
            if (counts && remaining > decimal.Zero)
            {
                rows.Add(new ProfitDebtRow(
                    order.Id,
                    order.Number,
                    order.Customer?.Name ?? string.Empty,
                    order.Currency,
                    order.Status,
                    order.TotalAmount,
                    paid));
            }
        }

        return rows
            .OrderBy(d => d.Currency)
            .ThenBy(d => d.Number, StringComparer.Ordinal)
            .ToList();
    }
}
