using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;
using RalraRa.Core.Snapshots;
using RalraRa.Data.Services;

namespace RalraRa.Data;

/// <summary>
/// Одноразовое снятие снимков прайса для заказов с замороженной ценой.
/// Каждому такому заказу без снимка строится снимок по текущему каталогу.
/// После прохода флаг <c>OrderSnapshotsTakenAtUtc</c> выставляется в момент старта,
/// и повторный вызов ничего не делает.
/// </summary>
/// <remarks>
/// Возвращает номера заказов, снимок для которых построить не удалось.
/// </remarks>
public static class OrderSnapshotInitializer
{
    /// <summary>Проход со стандартным построением снимка <see cref="OrderSnapshot.TryTake"/>.</summary>
    public static IReadOnlyList<string> Run(RalraRaDbContext db, DateTime nowUtc)
        => Run(db, nowUtc, OrderSnapshot.TryTake);

    /// <summary>Проход с заданной функцией построения снимка.</summary>
    internal static IReadOnlyList<string> Run(
        RalraRaDbContext db,
        DateTime nowUtc,
        Func<Order, ConstructionCatalog, SnapshotOrigin, DateTime, OrderSnapshot> take)
    {
        ArgumentNullException.ThrowIfNull(db);

        // Single throws when no settings row with Id 1 exists, so the run needs that row seeded
        // before it starts.
        var settings = db.CompanySettings.Single(c => c.Id == 1);
        // A set flag means the pass already ran; returning an empty list keeps repeat start-ups
        // from rebuilding snapshots.
        if (settings.OrderSnapshotsTakenAtUtc != null) return [];

        // Номера заказов, по которым построить снимок не удалось.
        var unrepriced = new List<string>();

        var candidates = db.Orders.Include(o => o.Items).Include(o => o.Snapshot)
            .Where(o => o.IsPriceFrozen).OrderBy(o => o.Number).ToList();

        if (candidates.Count > 0)
        {
            // The catalog is loaded only when there are frozen orders, and once for all of them.
            var catalog = PricingData.LoadCatalog(db);
            // Orders that already have a snapshot are left as they are, so existing frozen prices
            // are never overwritten.
            foreach (var order in candidates.Where(o => o.Snapshot == null))
            {
                OrderSnapshot? snapshot = null;
                // Every order in one run gets the same timestamp, the one that is also stored in
                // the flag.
                try { snapshot = take(order, catalog, SnapshotOrigin.Upgrade, nowUtc); }
                catch (Exception ex) when (ex is InvalidOperationException or ArgumentException
                    or FrozenCatalogFormatException)
                {
                    // Прочие исключения (например, сбой БД) пробрасываются дальше.
                }

                // A null result and a caught exception both count as a failure, and the order is
                // left without a snapshot.
                if (snapshot == null) unrepriced.Add(order.Number);
                else order.Snapshot = snapshot;
            }
        }

        // Флаг выставляется после прохода независимо от неудачных заказов.
        settings.OrderSnapshotsTakenAtUtc = nowUtc;
        // Snapshots and the flag are saved in a single SaveChanges call, so a failed save leaves
        // the flag unset and the next start-up tries again.
        db.SaveChanges();
        return unrepriced;
    }
}
