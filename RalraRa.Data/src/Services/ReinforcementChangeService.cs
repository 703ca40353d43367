using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;

namespace RalraRa.Data.Services;

/// <summary>
/// Reinforcement-change story in data form: find the orders whose construction still pins an outgoing
/// insert (for the pre-switch warning), and move the pins of editable orders to the incoming insert.
/// Changing what the system fits with never silently moves a saved order – the switch is a consent the
/// program asks for.
/// </summary>
public sealed class ReinforcementChangeService
{
    private readonly IDbContextFactory<RalraRaDbContext> _dbFactory;

    public ReinforcementChangeService(IDbContextFactory<RalraRaDbContext> dbFactory)
    {
        _dbFactory = dbFactory;
    }

    /// <summary>
    /// Orders that currently pin an insert of the given `(SystemCode, ProfileCode)`: every order made
    /// in the given system whose construction carries the code, open and closed alike. The walk
    /// happens in memory after one pass over all construction JSONs.
    /// </summary>
    public async Task<IReadOnlyList<PinnedReinforcementUse>> FindUsesAsync(string systemCode, string profileCode, CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        return await FindUsesAsync(db, systemCode, profileCode, cancellationToken);
    }

    private static async Task<IReadOnlyList<PinnedReinforcementUse>> FindUsesAsync(RalraRaDbContext db, string systemCode, string profileCode, CancellationToken cancellationToken)
    {
        // Every order item is loaded, since the system and the pin live inside the construction
        // JSON and cannot be filtered in the query; the cost grows with the whole order book, not
        // with the matches.
        var rows = await db.Orders.AsNoTracking()
            .SelectMany(o => o.Items, (o, i) => new { o.Id, o.Number, o.Status, i.ConstructionJson })
            .ToListAsync(cancellationToken);

        var uses = new List<PinnedReinforcementUse>();
        foreach (var r in rows)
        {
            // Items whose construction cannot be read are skipped rather than failing the whole
            // search.
            var c = ProfileUsageService.TryRead(r.ConstructionJson);
            if (c is null
                || !ConstructionCatalog.SameCode(c.SystemCode, systemCode)
                || !ReinforcementPins.TryGet(c, profileCode, out var code))
                continue;

            uses.Add(new PinnedReinforcementUse(new OrderUse(r.Id, r.Number, r.Status), code));
        }

        // Distinct folds repeats from several items of one order that pin the same code into one
        // entry; an order pinning two different codes stays listed twice. Ordinal sort on the
        // number keeps the list stable between calls.
        return uses
            .Distinct()
            .OrderBy(u => u.Order.Number, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// The import side: for every imported profile whose reinforcement differs from the one in the
    /// catalogue, reports the change together with the orders that pin the outgoing insert.
    /// Changes that affect no order are left out.
    /// Returns an empty list if the import re-fits nothing (an ordinary re-import).
    /// </summary>
    public async Task<IReadOnlyList<ReinforcementChange>> FindImportChangesAsync(IEnumerable<RalraRa.Core.Catalog.Import.ProfileImportItem> items, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(items);
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        var profiles = await db.Profiles.AsNoTracking().Include(p => p.ProfileSystem).Include(p => p.Reinforcement).ToListAsync(cancellationToken);

        var result = new List<ReinforcementChange>();
        foreach (var item in items)
        {
            // First match wins; system and profile code are compared with the catalogue's own code
            // rule, not plain string equality.
            var old = profiles.FirstOrDefault(p => ConstructionCatalog.SameCode(p.ProfileSystem.Code, item.SystemCode) && ConstructionCatalog.SameCode(p.Code, item.Code));
            // Profiles new to the catalogue have nothing to move from, so only existing ones whose
            // insert actually changes are reported.
            if (old is null || ReinforcementPins.Same(old.Reinforcement?.Code, item.ReinforcementCode))
                continue;

            // The same context serves every profile, but each call walks all order items again, so
            // an import that re-fits many profiles repeats the full pass.
            var uses = await FindUsesAsync(db, item.SystemCode, item.Code, cancellationToken);
            var change = ReinforcementChange.Create(item.SystemCode, old.Code, old.Reinforcement?.Code, item.ReinforcementCode, uses);
            if (change.Orders.Count > 0)
                result.Add(change);
        }
        return result;
    }

    /// <summary>
    /// The moving itself: in every selected editable order, the pins move to the incoming insert,
    /// split per profile, so a single order pinning several affected profiles gets each move applied
    /// on its own. An item's construction is written back only if something moved.
    /// </summary>
    public static async Task MoveOpenOrdersAsync(RalraRaDbContext db, IReadOnlyCollection<ReinforcementChange> changes, IReadOnlyCollection<int> orderIds, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(db);
        ArgumentNullException.ThrowIfNull(changes);
        ArgumentNullException.ThrowIfNull(orderIds);
        if (changes.Count == 0 || orderIds.Count == 0)
            return;

        // Ids of missing orders simply yield nothing; closed orders are loaded but filtered out
        // just below, so they are never rewritten.
        var orders = await db.Orders.Include(o => o.Items).Where(o => orderIds.Contains(o.Id)).ToListAsync(cancellationToken);
        foreach (var item in orders.Where(o => o.IsEditable).SelectMany(o => o.Items))
        {
            var construction = ProfileUsageService.TryRead(item.ConstructionJson);
            if (construction is null)
                continue;

            var moved = false;
            // Only changes for this item's own system apply.
            foreach (var change in changes.Where(c => ConstructionCatalog.SameCode(c.SystemCode, construction.SystemCode)))
            {
                // Each profile moves independently; a profile this order pins inside another system is
                // a stranger here, and moving it would corrupt the order.
                if (ReinforcementPins.TryGet(construction, change.ProfileCode, out var current) && !ReinforcementPins.Same(current, change.NewCode))
                {
                    ReinforcementPins.Set(construction, change.ProfileCode, change.NewCode);
                    moved = true;
                }
            }
            // Untouched items keep their original JSON, so no serialisation differences show up as
            // changes.
            if (moved)
                item.ConstructionJson = ConstructionSerializer.Serialize(construction);
        }

        // The caller owns the save.
    }
}
