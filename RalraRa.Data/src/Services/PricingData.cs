using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;
using RalraRa.Core.Snapshots;
using RalraRa.Core.Pricing;
using Microsoft.EntityFrameworkCore;

namespace RalraRa.Data.Services;
/// <summary>Everything the estimating and order screens need to price against.</summary>
public sealed class PricingData(ConstructionCatalog catalog, IReadOnlyDictionary<Currency, decimal> ratesToGel, CompanySettings settings, IReadOnlyList<Extra>? extras = null)
{
    public ConstructionCatalog Catalog { get; } = catalog;

    /// <summary>The picker catalog for <paramref name="order"/>.</summary>
    public OrderCatalog CatalogOf(Order order) => OrderCatalog.For(order, Catalog);
    /// <summary>The extras an order can take — a managed resource, editable without a code change.</summary>
    public IReadOnlyList<Extra> Extras { get; } = extras ?? Array.Empty<Extra>();
    /// <summary>Rate to GEL per currency; GEL itself is not a row.</summary>
    public IReadOnlyDictionary<Currency, decimal> RatesToGel { get; } = ratesToGel;
    /// <summary>
    /// Built from the constructor argument, not the filtered RatesToGel copy, so both always hold
    /// the same rates.
    /// </summary>
    public CurrencyConverter Rates { get; } = new(ratesToGel);
    public CompanySettings Settings { get; } = settings;
    public VatTerms Vat => Settings.VatTerms;

    /// <summary>One item priced in <paramref name="currency"/> — null when the catalog no longer supports it exactly,
    /// or when the catalog is too sparse to price it.</summary>
    public OrderItemPrice? Price(OrderItem item, Currency currency)
    {
        // A position the catalog no longer supports exactly is refused before pricing, so a stale
        // item gets null instead of a price built from substitute parts.
        if (PositionCheck.Reasons(item, Catalog).Count > 0) return null;
        // InvalidOperationException is the sparse-catalog signal and maps to null like an
        // unsupported item; any other exception still propagates.
        try { return OrderItemPricer.Price(item.ReadConstruction(), Catalog, Rates, currency, Settings.LabourRates); }
        catch (InvalidOperationException) { return null; }
    }

    /// <summary>Recompute an order's prices against the current catalog. True when a catalog-borne number moved.
    /// Extras are repriced too.</summary>
    public bool Reprice(Order order)
        => order.ApplyCatalogPrices(
            item => Price(item, order.Currency),
            Vat,
            (extra, items) => OrderExtraPricer.Apply(extra, items, Extras, Catalog, Rates, order.Currency));

    /// <summary>
    /// Every list is ordered by Code, so pickers and catalog lookups see a stable order between
    /// loads.
    /// </summary>
    public static async Task<PricingData> LoadAsync(RalraRaDbContext db, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(db);
        // Systems runs first and alone; the queries share one DbContext, which cannot run two at
        // once.
        var systems = await Systems(db).ToListAsync(cancellationToken);
        var glasses = await db.Glass.AsNoTracking().OrderBy(g => g.Code).ToListAsync(cancellationToken);
        var colors = await db.Colors.AsNoTracking().OrderBy(c => c.Code).ToListAsync(cancellationToken);
        var hardware = await db.Hardware.AsNoTracking().OrderBy(h => h.Code).ToListAsync(cancellationToken);
        var reinforcements = await db.Reinforcements.AsNoTracking().OrderBy(r => r.Code).ToListAsync(cancellationToken);
        var extras = await db.Extras.AsNoTracking().OrderBy(e => e.Code).ToListAsync(cancellationToken);
        var rows = await db.CurrencyRates.AsNoTracking().ToListAsync(cancellationToken);
        // Rows with a zero or negative rate are dropped, so those currencies look unpriced rather
        // than dividing by or multiplying with a bad rate; a duplicate currency row would make
        // ToDictionary throw.
        var rates = rows.Where(r => r.RateToGel > 0).ToDictionary(r => r.Currency, r => r.RateToGel);
        // With no settings row, default CompanySettings stand in, so VAT and labour rates come
        // from its defaults instead of failing the load.
        var settings = await db.CompanySettings.AsNoTracking().FirstOrDefaultAsync(cancellationToken) ?? new CompanySettings();
        return new PricingData(new ConstructionCatalog(systems, glasses, colors, hardware, reinforcements), rates, settings, extras);
    }
    /// <summary>Synchronous load of the catalog alone.</summary>
    internal static ConstructionCatalog LoadCatalog(RalraRaDbContext db) => new(
        Systems(db).ToList(), db.Glass.AsNoTracking().OrderBy(g => g.Code).ToList(), db.Colors.AsNoTracking().OrderBy(c => c.Code).ToList(),
        db.Hardware.AsNoTracking().OrderBy(h => h.Code).ToList(), db.Reinforcements.AsNoTracking().OrderBy(r => r.Code).ToList());

    /// <summary>Split-query: one query per graph level, fan-out killed.</summary>
    private static IQueryable<ProfileSystem> Systems(RalraRaDbContext db)
        => db.ProfileSystems.AsNoTracking()
            .Include(s => s.Profiles).ThenInclude(p => p.ColorPrices)
            .Include(s => s.Profiles).ThenInclude(p => p.Reinforcement)
            .Include(s => s.Rules)
            .AsSplitQuery()
            .OrderBy(s => s.Code);
}
