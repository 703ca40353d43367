/*
 * Builds a profit report by loading the single company settings row, the qualifying orders with
 * their customers and items, and those orders' payments through one short-lived context. It then
 * pairs each order with its payments and hands them to the calculator with the period, date basis,
 * VAT terms and time zone.
 */
using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Orders;
using RalraRa.Core.Profit;
using RalraRa.Data;

namespace RalraRa.Data.Services;

/// <summary>
/// Loads orders and payments from the database and runs the pure-core
/// calculator. EF reads live here; all math lives in RalraRa.Core.
/// </summary>
public sealed class ProfitReportService
{
    private readonly IDbContextFactory<RalraRaDbContext> _dbFactory;
    public ProfitReportService(IDbContextFactory<RalraRaDbContext> dbFactory) { _dbFactory = dbFactory; }

    public async Task<ProfitReportResult> CalculateAsync(ReportPeriod period, ProfitDateBasis basis,
        TimeZoneInfo? zone = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(period);

        await using RalraRaDbContext db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        // SingleAsync throws unless exactly one settings row exists.
        RalraRa.Core.Catalog.CompanySettings settings = await db.CompanySettings
            .AsNoTracking()
            .SingleAsync(cancellationToken);

        // Draft and offer orders are kept only when at least one payment already references them.
        List<Order> orders = await db.Orders
            .AsNoTracking()
            .Where(o => (o.Status != OrderStatus.Draft && o.Status != OrderStatus.Offer)
                || db.OrderPayments.Any(p => p.OrderId == o.Id))
            .Include(o => o.Customer)
            .Include(o => o.Items)
            .AsSplitQuery()
            .ToListAsync(cancellationToken);

        HashSet<int> ids = orders.Select(o => o.Id).ToHashSet();

        List<RalraRa.Core.Payments.OrderPayment> payments = await db.OrderPayments
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        // Every payment is loaded, then filtered in memory against the loaded order ids.
        ILookup<int, RalraRa.Core.Payments.OrderPayment> paymentsByOrder = payments
            .Where(p => ids.Contains(p.OrderId))
            .ToLookup(p => p.OrderId);

        IEnumerable<ProfitReportOrder> orderViews = orders
            .Select(o => new ProfitReportOrder(o, paymentsByOrder[o.Id].ToList()));

        return ProfitReport.Calculate(
            orderViews,
            new ProfitReportOptions(period, basis, settings.VatTerms, zone ?? TimeZoneInfo.Local));
    }
}
