/*
 * Freezes an order's pricing catalog as a snapshot and keeps that snapshot in step with the
 * current catalog. Each public method opens its own context from the factory and loads the order,
 * with its items and snapshot, together with the pricing data. Re-freezing and completion both
 * work in two steps. First a Prepare method builds a SnapshotUpdate holding the old and new JSON
 * and the calculation changes for display. Then ApplyAsync rebuilds the same update from fresh
 * data and writes it only if it still matches what was shown. FindNoticesAsync separately lists
 * orders whose snapshot is missing or outdated.
 */
using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Common;
using RalraRa.Core.Cutting;
using RalraRa.Core.Orders;
using RalraRa.Core.Snapshots;

namespace RalraRa.Data.Services;

/// <summary>Фиксация калькуляции заказа: перефиксация и завершение снимка. Слой данных: БД читается внутри, контекст не покидает метод.</summary>
public sealed class OrderSnapshotService(IDbContextFactory<RalraRaDbContext> dbFactory)
{
    /// <summary>
    /// Clock used for TakenAtUtc and UpdatedAtUtc in ApplyAsync; it can be replaced at
    /// initialization.
    /// </summary>
    public Func<DateTime> UtcNow { get; init; } = () => DateTime.UtcNow;

    /// <summary>Заказы главного окна с деталью по <see cref="SnapshotState"/>; чтение идёт в фоновой задаче с собственным контекстом.</summary>
    public Task<IReadOnlyList<SnapshotNotice>> FindNoticesAsync(CancellationToken cancellationToken = default) => Task.Run(() => FindNoticesCoreAsync(cancellationToken), cancellationToken);

    /// <summary>
    /// Frozen orders with no snapshot row come from one query as Missing. Orders in production or
    /// completed that have a snapshot are checked against the pricing data. A snapshot problem
    /// gives Missing, an outdated catalog gives Outdated, and all other orders are dropped. The two
    /// queries cannot overlap because one needs a null snapshot and the other a non-null one.
    /// </summary>
    private async Task<IReadOnlyList<SnapshotNotice>> FindNoticesCoreAsync(CancellationToken cancellationToken)
    {
        await using var db = await dbFactory.CreateDbContextAsync(cancellationToken);
        // маркер без снимка — чистый SQL
        var missing = await db.Orders.AsNoTracking().Where(o => o.IsPriceFrozen && o.Snapshot == null)
            .Select(o => new SnapshotNotice(o.Id, o.Number, o.Status, SnapshotState.Missing)).ToListAsync(cancellationToken);
        var open = await db.Orders.AsNoTracking().Include(o => o.Items).Include(o => o.Snapshot)
            .Where(o => o.Snapshot != null && (o.Status == OrderStatus.InProduction || o.Status == OrderStatus.Completed)).ToListAsync(cancellationToken);
        // Returning early here avoids loading the pricing data when no order needs checking.
        if (open.Count == 0)
        {
            // Ordinal ordering compares number strings character by character, so "10" sorts
            // before "9".
            return [.. missing.OrderBy(n => n.Number, StringComparer.Ordinal)];
        }
        var pricing = await PricingData.LoadAsync(db, cancellationToken);
        var notices = open.Select(o =>
        {
            // Select is lazy and runs during the final materialization, so cancellation is checked
            // once per order at that point.
            cancellationToken.ThrowIfCancellationRequested();
            var c = pricing.CatalogOf(o);
            if (c.Problem is null)
            {
                // A null result means the order needs no notice; OfType then removes it from the
                // sequence.
                return c.IsOutdated ? new SnapshotNotice(o.Id, o.Number, o.Status, SnapshotState.Outdated) : null;
            }
            return new SnapshotNotice(o.Id, o.Number, o.Status, SnapshotState.Missing);
        }).OfType<SnapshotNotice>();
        return [.. missing.Concat(notices).OrderBy(n => n.Number, StringComparer.Ordinal)];
    }

    /// <summary>Расчёт заказа по замороженному каталогу против текущего каталога; без заморозки или при проблеме снимка — пусто.</summary>
    public async Task<IReadOnlyList<CalculationChange>> CompareWithCurrentAsync(int orderId, CancellationToken cancellationToken = default)
    {
        await using var db = await dbFactory.CreateDbContextAsync(cancellationToken);
        var (order, pricing) = await LoadAsync(db, orderId, cancellationToken);
        var catalog = pricing.CatalogOf(order);

        // The calculation under the frozen catalog is compared with the one under the current
        // catalog. An unfrozen order or an unreadable snapshot yields an empty list instead.
        return order.IsPriceFrozen && catalog.Problem is null ? PositionCalculation.Compare(order, catalog.Catalog, pricing.Catalog) : [];
    }

    /// <summary>Подготовка перефиксации заказа для показа пользователю; применение — <see cref="ApplyAsync"/>.</summary>
    public async Task<SnapshotUpdate> PrepareUpdateAsync(int orderId, CancellationToken cancellationToken = default)
    {
        await using var db = await dbFactory.CreateDbContextAsync(cancellationToken);
        var (order, pricing) = await LoadAsync(db, orderId, cancellationToken);
        // The context stays open for the inner overload because it still queries cutting runs.
        return await PrepareUpdateAsync(db, order, pricing, cancellationToken);
    }

    /// <summary>Подготовка завершения снимка заказа для показа пользователю; применение — <see cref="ApplyAsync"/>.</summary>
    public async Task<SnapshotUpdate> PrepareCompletionAsync(int orderId, CancellationToken cancellationToken = default)
    {
        await using var db = await dbFactory.CreateDbContextAsync(cancellationToken);
        var (order, pricing) = await LoadAsync(db, orderId, cancellationToken);
        return await PrepareCompletionAsync(db, order, pricing, cancellationToken);
    }

    /// <summary>Применить согласованное показанное (UI показал Preview из Prepare*, юзер согласился); текущее состояние готовится заново — если оно разошлось с показанным, ничего не пишется, искажения сумм не допускаются.</summary>
    public async Task<IReadOnlyList<ValidationError>> ApplyAsync(SnapshotUpdate shown, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(shown);
        await using var db = await dbFactory.CreateDbContextAsync(cancellationToken);
        var (order, pricing) = await LoadAsync(db, shown.OrderId, cancellationToken);
        // The update is rebuilt from freshly loaded data rather than trusted from the caller, so
        // only the flag and JSON of the shown update are used.
        var current = shown.IsCompletion
            ? await PrepareCompletionAsync(db, order, pricing, cancellationToken)
            : await PrepareUpdateAsync(db, order, pricing, cancellationToken);
        if (current.Errors.Count > 0)
        {
            return current.Errors;
        }

        // A refused preparation has null NewJson. The write is rejected if the stored JSON
        // changed, if the catalog now gives different JSON, or if the cut status changed since the
        // preview.
        if (current.NewJson is null || current.NewJson != shown.NewJson || current.OldJson != shown.OldJson || current.IsCut != shown.IsCut)
        {
            return [Error("Order_SnapshotChanged")];
        }

        // On a first freeze the order has no snapshot entity yet, so one is created and attached
        // through the tracked order.
        order.Snapshot ??= new OrderSnapshot();
        order.Snapshot.Write(FrozenCatalogSerializer.Deserialize(current.NewJson));
        order.Snapshot.Origin = SnapshotOrigin.Manual;
        order.Snapshot.TakenAtUtc = UtcNow();
        order.UpdatedAtUtc = UtcNow();
        // LoadAsync reads without AsNoTracking, so this single save persists both the snapshot and
        // the order timestamp.
        await db.SaveChangesAsync(cancellationToken);
        return [];
    }

    private static async Task<(Order Order, PricingData Pricing)> LoadAsync(RalraRaDbContext db, int orderId, CancellationToken cancellationToken)
    {
        // SingleAsync throws when no order has this id.
        var order = await db.Orders.Include(o => o.Items).Include(o => o.Snapshot).SingleAsync(o => o.Id == orderId, cancellationToken);
        var pricing = await PricingData.LoadAsync(db, cancellationToken);
        return (order, pricing);
    }

    /// <summary>Перефиксация на текущий каталог: позиция, валидная по снимку, но ломаемая текущим каталогом, — отказ без изменений БД. Без читаемого снимка это первая фиксация.</summary>
    private static async Task<SnapshotUpdate> PrepareUpdateAsync(RalraRaDbContext db, Order order, PricingData pricing, CancellationToken cancellationToken)
    {
        // This records whether the order appears in any cutting run, so ApplyAsync can detect a
        // change in it.
        var isCut = await db.CuttingRunOrders.AnyAsync(r => r.OrderId == order.Id, cancellationToken);
        // An empty string stands for "no snapshot", so the old JSON can still be compared for
        // equality in ApplyAsync.
        var old = order.Snapshot?.Json ?? string.Empty;
        var catalog = pricing.CatalogOf(order);
        // && binds tighter than ||. Refusal happens when the order is not frozen, or when the
        // snapshot is readable and the status forbids updating. With an unreadable snapshot the
        // status is not checked at all.
        if (!order.IsPriceFrozen || catalog.Problem is null && !OrderStatusRules.CanUpdateSnapshot(order.Status))
        {
            return new(order.Id, false, old, null, [], isCut, [Error("Order_SnapshotNotAllowed")]);
        }
        if (catalog.Problem is null)
        {
            // A position that passes against the snapshot (0 reasons) but fails against the
            // current catalog (say 2 reasons) blocks re-freezing. Only the first such position is
            // reported, as a warning.
            var failure = order.OrderedItems.Where(i => PositionCheck.Reasons(i, catalog).Count == 0 && PositionCheck.Reasons(i, pricing.Catalog).Count > 0)
                .Select(i => new PositionFailure(order.Number, i.Position, PositionCheck.Reasons(i, pricing.Catalog)).ToWarning()).FirstOrDefault();
            if (failure is not null)
            {
                return new(order.Id, false, old, null, [], isCut, [failure]);
            }
        }
        // Only the JSON of this snapshot is used here; ApplyAsync sets the origin and time when it
        // writes.
        var snapshot = OrderSnapshot.TryTake(order, pricing.Catalog, SnapshotOrigin.Manual, DateTime.UnixEpoch); // предупреждения уже собраны общей проверкой
        // A null result means the current catalog cannot reproduce the order identically.
        if (snapshot is null)
        {
            return new(order.Id, false, old, null, [], isCut, [Error("Order_SnapshotNotIdentical")]);
        }
        var changes = catalog.Problem is null ? PositionCalculation.Compare(order, catalog.Catalog, pricing.Catalog) : Array.Empty<CalculationChange>();
        // IsFirst is set when no readable snapshot existed; in that case no change list is built.
        return new(order.Id, false, old, snapshot.Json, changes, isCut, []) { IsFirst = catalog.Problem is not null };
    }

    /// <summary>Завершение: снимок дополняется из текущего каталога для позиций, не проходящих проверку по снимку; расчёт остальных позиций меняться не должен, иначе отказ.</summary>
    private static async Task<SnapshotUpdate> PrepareCompletionAsync(RalraRaDbContext db, Order order, PricingData pricing, CancellationToken cancellationToken)
    {
        var isCut = await db.CuttingRunOrders.AnyAsync(r => r.OrderId == order.Id, cancellationToken);
        var old = order.Snapshot?.Json ?? string.Empty;
        var catalog = pricing.CatalogOf(order);
        // Completion needs a readable frozen snapshot and a status that allows pinning.
        if (!order.IsPriceFrozen || catalog.Problem is not null || !OrderStatusRules.CanPinLocked(order.Status))
        {
            return new(order.Id, true, old, null, [], isCut, [Error("Order_SnapshotNotAllowed")]);
        }

        // Positions that fail the check under the frozen catalog are the ones whose catalog
        // entries get added.
        var extending = order.OrderedItems.Where(i => PositionCheck.Reasons(i, catalog).Count > 0).ToList();
        // Catalog entries are taken from the current catalog for the failing positions only and
        // merged into the existing frozen catalog.
        var pinned = FrozenCatalogBuilder.Complete(order.Snapshot!.Read(), OrderSnapshot.TakeCatalog(new() { Items = extending }, pricing.Catalog));
        var completedCatalog = FrozenCatalogBuilder.Restore(pinned);
        // Every other position must produce exactly the same calculation text under the old and
        // the completed catalog. Any difference refuses the completion.
        if (order.OrderedItems.Except(extending).Any(i => PositionCalculation.Of(i, catalog.Catalog).ExactText != PositionCalculation.Of(i, completedCatalog).ExactText))
        {
            return new(order.Id, true, old, null, [], isCut, [Error("Order_SnapshotNotIdentical")]);
        }
        // If every extended position still fails, nothing was gained. When no position needed
        // extending, All is true and this refusal applies as well.
        if (extending.All(i => PositionCheck.Reasons(i, completedCatalog).Count > 0))
        {
            return new(order.Id, true, old, null, [], isCut, [Error("Order_SnapshotNothingToAdd")]);
        }
        return new(order.Id, true, old, FrozenCatalogSerializer.Serialize(pinned), PositionCalculation.Compare(order, catalog.Catalog, completedCatalog), isCut, []);
    }

    /// <summary>
    /// All errors share the "Snapshot" category and differ only by key.
    /// </summary>
    private static ValidationError Error(string key) => new("Snapshot", key);
}
