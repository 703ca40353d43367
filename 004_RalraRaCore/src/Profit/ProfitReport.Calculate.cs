using RalraRa.Core.Orders;
using RalraRa.Core.Payments;

namespace RalraRa.Core.Profit;

// The report run itself, assembled from the per-order rows and the rollups beside it.
public static partial class ProfitReport
{
    /// <summary>
    /// The report over <paramref name="orders"/>. An order is dated by its price freeze
    /// (<see cref="ProfitDateBasis.Confirmed"/>) or its completion
    /// (<see cref="ProfitDateBasis.Completed"/>), on the shop's day; orders dated in the period
    /// are reported, cancelled ones apart. An order whose status says it has that moment but no
    /// time is recorded is listed by number as undated. Payments are those dated in the period;
    /// debts stand at the period's last day.
    /// </summary>
    public static ProfitReportResult Calculate(IEnumerable<ProfitReportOrder> orders, ProfitReportOptions options)
    {
        ArgumentNullException.ThrowIfNull(orders);
        ArgumentNullException.ThrowIfNull(options);
        var all = orders.ToList();
        var period = options.Period;

        var rows = new List<ProfitReportRow>();
        var undated = new List<string>();
        foreach (var (order, _) in all)
        {
            var (at, expected) = options.Basis == ProfitDateBasis.Completed
                ? (order.CompletedAtUtc, order.Status == OrderStatus.Completed)
                : (order.PriceFrozenAtUtc, order.IsPriceFrozen);
            if (at is null)
            {
                if (expected) undated.Add(order.Number);
                continue;
            }
            var day = LocalDay(at.Value, options.TimeZone);
            if (period.Contains(day))
                rows.Add(Row(order, day, options.CurrentVat));
        }

        var active = Sorted(rows.Where(r => r.Status != OrderStatus.Cancelled));
        var cancelled = Sorted(rows.Where(r => r.Status == OrderStatus.Cancelled));

        var customers = active
            .GroupBy(r => (r.CustomerId, r.CustomerName, r.Currency))
            .Select(g => new ProfitCustomerTotal(g.Key.CustomerId, g.Key.CustomerName, g.Key.Currency,
                ProfitSum.Of(g.Select(r => r.Total))))
            .OrderBy(c => c.CustomerName, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(c => c.CustomerId)
            .ThenBy(c => c.Currency)
            .ToList();
        var systems = active
            .SelectMany(r => r.Systems.Select(s => (s.System, r.Currency, s.Line)))
            .GroupBy(s => (s.System, s.Currency))
            .Select(g => new ProfitSystemTotal(g.Key.System, g.Key.Currency, ProfitSum.Of(g.Select(s => s.Line))))
            .OrderBy(s => s.System.Kind)
            .ThenBy(s => s.System.Code, StringComparer.OrdinalIgnoreCase)
            .ThenBy(s => s.Currency)
            .ToList();

        // Voided payments stay listed, as in the payment report; the totals and months count only
        // the payments that count.
        var payments = all
            .SelectMany(o => o.Payments
                .Where(p => period.Contains(p.Date))
                .Select(p => new PaymentReportRow(p, o.Order.Number, o.Order.Customer?.Name ?? string.Empty,
                    o.Order.Currency, o.Order.Status)))
            .OrderBy(p => p.Payment.Date)
            .ThenBy(p => p.OrderNumber, StringComparer.Ordinal)
            .ThenBy(p => p.Payment.Number)
            .ToList();

        var debts = Debts(all, period.To, options.TimeZone);
        var debtTotals = debts
            .GroupBy(d => d.Currency)
            .OrderBy(g => g.Key)
            .Select(g => new ProfitDebtTotal(g.Key, g.Sum(d => d.Remaining), g.Count()))
            .ToList();

        return new ProfitReportResult(
            period,
            options.Basis,
            active,
            CurrencyTotals(active),
            customers,
            systems,
            cancelled,
            CurrencyTotals(cancelled),
            undated.Order(StringComparer.Ordinal).ToList(),
            Months(period, active, payments),
            payments,
            PaymentReport.Totals(payments.Select(p => p.Payment)),
            debts,
            debtTotals);
    }
}
