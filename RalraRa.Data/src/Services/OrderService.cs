using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Core.Pricing;
using RalraRa.Core.Snapshots;

namespace RalraRa.Data.Services;

/// <summary>
/// The order aggregate's persistence: the list, one order with its items, saving, status changes
/// with their pins and snapshot, number assignment, the copy shortcut and deletion.
///
/// A fresh context for every call: create one per operation and dispose it.
/// </summary>
public sealed class OrderService(IDbContextFactory<RalraRaDbContext> dbFactory)
{
    /// <summary>The clock every stamp is read from. The app passes its own UTC clock; the default holds.</summary>
    public Func<DateTime> UtcNow { get; init; } = () => DateTime.UtcNow;

    /// <summary>Today in the local zone.</summary>
    private DateOnly Today => DateOnly.FromDateTime(UtcNow().ToLocalTime());

    /// <summary>The grid: every order newest first, with its customer, its price, its positions with unpinned materials, and its payments.</summary>
    /// <remarks>
    /// Every order whose price is not frozen is repriced and saved first, so the totals listed
    /// follow the current catalog. Positions of cancelled orders are not counted as unpinned; a
    /// voided payment counts towards the number of payments but not towards the sum paid.
    /// </remarks>
    public async Task<IReadOnlyList<OrderSummary>> ListAsync(CancellationToken cancellationToken = default)
    {
        await using RalraRaDbContext db = await dbFactory.CreateDbContextAsync(cancellationToken);

        // Loaded tracked so the repriced totals can be written back before the list is read.
        List<Order> unfrozen = await db.Orders
            .Include(o => o.Items)
            .Where(o => !o.IsPriceFrozen)
            .ToListAsync(cancellationToken);

        if (unfrozen.Count > 0)
        {
            PricingData reference = await PricingData.LoadAsync(db, cancellationToken);
            foreach (Order order in unfrozen) reference.Reprice(order);
            // Saved before the summaries are queried, so the totals read next are the repriced
            // ones.
            await db.SaveChangesAsync(cancellationToken);
        }

        var rows = await db.Orders.AsNoTracking()
            .Select(o => new
            {
                o.Id, o.Number, o.Date, o.CustomerId,
                CustomerName = o.Customer.Name, o.Status, o.Currency, o.TotalAmount,
                ItemCount = o.Items.Count, o.IsPriceFrozen, o.CreatedAtUtc,
            })
            .ToListAsync(cancellationToken);

        // Construction text is pulled into memory because the unpinned check runs in code, not in
        // SQL.
        var constructions = await db.Orders.AsNoTracking()
            .Where(o => o.Status != OrderStatus.Cancelled)
            .SelectMany(o => o.Items)
            .Select(i => new { i.OrderId, i.ConstructionJson })
            .ToListAsync(cancellationToken);
        // A temporary item is built from the stored construction only to run the check; it is
        // never added to the context.
        Dictionary<int, int> unpinned = constructions
            .Where(i => !PositionCheck.UnpinnedMaterials(new OrderItem { ConstructionJson = i.ConstructionJson }).IsEmpty)
            .CountBy(i => i.OrderId)
            .ToDictionary();

        var paymentRows = await db.OrderPayments.AsNoTracking()
            .Select(p => new { p.OrderId, p.OrderAmount, Counts = p.VoidedAtUtc == null })
            .ToListAsync(cancellationToken);
        Dictionary<int, (decimal Paid, int Count)> payments = paymentRows
            .GroupBy(p => p.OrderId)
            .ToDictionary(g => g.Key,
                g => (g.Where(p => p.Counts).Sum(p => p.OrderAmount), g.Count()));

        // Sorted in memory; the creation stamp and then the id break ties between orders of the
        // same date, so the order of the list is stable.
        return rows
            .OrderByDescending(r => r.Date)
            .ThenByDescending(r => r.CreatedAtUtc)
            .ThenByDescending(r => r.Id)
            .Select(r =>
            {
                (decimal Paid, int Count) money = payments.GetValueOrDefault(r.Id);
                return new OrderSummary(r.Id, r.Number, r.Date, r.CustomerId, r.CustomerName,
                    r.Status, r.Currency, r.TotalAmount, r.ItemCount, r.IsPriceFrozen,
                    unpinned.GetValueOrDefault(r.Id), money.Paid, money.Count);
            })
            .ToList();
    }

    /// <summary>One order with its customer, its items and its snapshot, repriced. Null when unknown.</summary>
    public async Task<Order?> GetAsync(int orderId, CancellationToken cancellationToken = default)
    {
        await using RalraRaDbContext db = await dbFactory.CreateDbContextAsync(cancellationToken);

        Order? order = await db.Orders.AsNoTracking()
            .Include(o => o.Customer)
            .Include(o => o.Items)
            .Include(o => o.Snapshot)
            .SingleOrDefaultAsync(o => o.Id == orderId, cancellationToken);

        // The read is untracked, so repricing changes only the returned object and writes nothing.
        if (order != null) (await PricingData.LoadAsync(db, cancellationToken)).Reprice(order);
        return order;
    }

    /// <summary>
    /// A new order for a customer, dated today, in the given currency or the company's default,
    /// with the default markup. The number is assigned in the order's own year. No items: building
    /// the lines is its own call.
    /// </summary>
    public async Task<Order> CreateAsync(int customerId, Currency? currency = null, CancellationToken cancellationToken = default)
    {
        await using RalraRaDbContext db = await dbFactory.CreateDbContextAsync(cancellationToken);

        // With no settings row, the defaults of a new settings object supply the currency and the
        // markup.
        CompanySettings settings = await db.CompanySettings.AsNoTracking().FirstOrDefaultAsync(cancellationToken)
            ?? new CompanySettings();

        DateTime now = UtcNow();
        var order = new Order
        {
            Date = Today, CustomerId = customerId,
            Currency = currency ?? settings.DefaultQuoteCurrency,
            MarkupPercent = settings.DefaultMarkupPercent,
            CreatedAtUtc = now, UpdatedAtUtc = now,
        };
        // The number is taken from the order's own date, so it stays consistent with the year of
        // that date.
        order.Number = await NextNumberAsync(db, order.Date.Year, cancellationToken);

        db.Orders.Add(order);
        await db.SaveChangesAsync(cancellationToken);
        return order;
    }

    /// <summary>
    /// Saves the order's header and its items. The note and the quote terms are always saved;
    /// a locked order saves nothing else. An editable order is validated first, then its header
    /// is copied and its items are taken as they stand, matched by id, deleted when the screen
    /// dropped them. The currency cannot change once the order has payments.
    /// </summary>
    public async Task<IReadOnlyList<ValidationError>> SaveAsync(Order order, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(order);

        await using RalraRaDbContext db = await dbFactory.CreateDbContextAsync(cancellationToken);

        Order row = await db.Orders.Include(o => o.Items).SingleAsync(o => o.Id == order.Id, cancellationToken);
        // Note and terms are written before the lock check, so a locked order still saves them.
        row.Note = string.IsNullOrWhiteSpace(order.Note) ? null : order.Note.Trim();
        row.QuoteTerms = string.IsNullOrWhiteSpace(order.QuoteTerms) ? null : order.QuoteTerms.Trim();
        row.UpdatedAtUtc = UtcNow();

        // A locked order saves its note and its terms only.
        if (!row.IsEditable)
        {
            await db.SaveChangesAsync(cancellationToken);
            return [];
        }

        // Validation reads the incoming order, not the stored one, so nothing on the row changes
        // while errors are returned.
        var errors = new List<ValidationError>(order.ValidateTerms());
        errors.AddRange(order.Items
            .Where(i => i.FixedUnitPrice is < 0)
            .Select(_ => new ValidationError(nameof(OrderItem.FixedUnitPrice), "Validation_NotNegative")));

        // A negative number anywhere on the order's extras fails the save: the line would invert
        // the bill it landed on.
        errors.AddRange(order.AllExtras.SelectMany(e => e.Validate()));
        if (errors.Count > 0) return errors;

        // The payments query runs only when the currency actually changes.
        if (row.Currency != order.Currency
            && await db.OrderPayments.AnyAsync(p => p.OrderId == row.Id, cancellationToken))
            return [new("Currency", "Order_CurrencyHasPayments")];

        row.Date = order.Date;
        row.CustomerId = order.CustomerId;
        row.Currency = order.Currency;
        row.MarkupPercent = order.MarkupPercent;
        row.AdvancePercent = order.AdvancePercent;
        row.DiscountKind = order.DiscountKind;
        row.DiscountValue = order.DiscountValue;

        // Match the items by id: the ones the screen left are updated in place, the new ones are
        // added, the ones it dropped are deleted.
        var keep = order.Items.Where(i => i.Id != 0).Select(i => i.Id).ToHashSet();
        // Tracked items whose id the screen no longer sends are dropped from the collection; new
        // items with id zero are never in the keep set, but none are tracked yet, so nothing valid
        // is lost here.
        row.Items.RemoveAll(i => !keep.Contains(i.Id));

        foreach (OrderItem item in order.Items)
        {
            // An id that no longer matches a tracked item is added as a new item rather than
            // failing.
            OrderItem? target = item.Id == 0 ? null : row.Items.SingleOrDefault(i => i.Id == item.Id);
            if (target == null)
            {
                target = new OrderItem();
                row.Items.Add(target);
            }
            CopyItem(item, target);
            // The fixed price is copied separately because the shared item copy leaves it out.
            target.FixedUnitPrice = item.FixedUnitPrice;
            MergeExtras(db, item.Extras, target.Extras);
        }

        MergeExtras(db, order.Extras, row.Extras);

        // Positions are renumbered after the merge, so removed and added items leave no gaps.
        row.Renumber();
        (await PricingData.LoadAsync(db, cancellationToken)).Reprice(row);
        await db.SaveChangesAsync(cancellationToken);
        return [];
    }

    /// <summary>
    /// The positions of one order whose materials are not pinned yet: each with the pins the
    /// order's catalog would give it, or with the reasons it cannot be pinned. When the catalog
    /// itself has a problem, that problem is every position's reason.
    /// </summary>
    public async Task<IReadOnlyList<PositionPins>> FindPinsAsync(int orderId, CancellationToken cancellationToken = default)
    {
        await using RalraRaDbContext db = await dbFactory.CreateDbContextAsync(cancellationToken);
        Order order = await db.Orders.AsNoTracking()
            .Include(o => o.Items)
            .Include(o => o.Snapshot)
            .SingleAsync(o => o.Id == orderId, cancellationToken);
        PricingData data = await PricingData.LoadAsync(db, cancellationToken);
        return FindPins(order, data.CatalogOf(order));
    }

    /// <summary>
    /// Pins a locked order's positions to the materials of its catalog. <paramref name="shown"/>
    /// is exactly what <see cref="FindPinsAsync"/> offered; any difference refuses, and never
    /// pins silently.
    /// </summary>
    public async Task<IReadOnlyList<ValidationError>> PinLockedAsync(
        int orderId, IReadOnlyList<PositionPins> shown, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(shown);

        await using RalraRaDbContext db = await dbFactory.CreateDbContextAsync(cancellationToken);

        Order order = await db.Orders.Include(o => o.Items)
            .Include(o => o.Snapshot)
            .SingleAsync(o => o.Id == orderId, cancellationToken);

        if (!OrderStatusRules.CanPinLocked(order.Status))
            return [new("Status", "Order_PinsChanged")];

        PricingData data = await PricingData.LoadAsync(db, cancellationToken);
        IReadOnlyList<ValidationError> errors = ApplyPins(order, data.CatalogOf(order), shown);
        if (errors.Count > 0) return errors;

        // Only the stamp changes besides the pins; the price is not recomputed here.
        order.UpdatedAtUtc = UtcNow();
        await db.SaveChangesAsync(cancellationToken);
        return [];
    }

    /// <summary>
    /// Applies a status change. A change that freezes the price first pins every position as
    /// <paramref name="shownPins"/> offered, then takes a snapshot of the catalog; a snapshot
    /// that cannot be taken refuses the change.
    /// </summary>
    public async Task<IReadOnlyList<ValidationError>> ChangeStatusAsync(
        int orderId, OrderStatus target, IReadOnlyList<PositionPins>? shownPins = null,
        CancellationToken cancellationToken = default)
    {
        await using RalraRaDbContext db = await dbFactory.CreateDbContextAsync(cancellationToken);

        Order order = await db.Orders.Include(o => o.Items)
            .Include(o => o.Snapshot)
            .SingleAsync(o => o.Id == orderId, cancellationToken);

        PricingData data = await PricingData.LoadAsync(db, cancellationToken);
        // Repriced before the status change so the change and its VAT work on current totals.
        data.Reprice(order);

        // Read before the status changes, since the rule compares the current status with the
        // target.
        bool freezing = OrderStatusRules.Freezes(order.Status, target);
        IReadOnlyList<ValidationError> errors = order.ChangeStatus(
            target, data.Vat, UtcNow());
        // Nothing has been saved yet, so returning here leaves the stored order as it was.
        if (errors.Count > 0) return errors;

        if (freezing)
        {
            // Freezing pins against the current catalog with no catalog problem, unlike the
            // locked-order path, which uses the order's own catalog; with no pins shown, any
            // position that is still pinnable refuses the change.
            errors = ApplyPins(order, data.Catalog, shownPins ?? [], null);
            if (errors.Count > 0) return errors;

            // The snapshot is taken after pinning, so it records the materials the positions now
            // point to.
            order.Snapshot = OrderSnapshot.TryTake(order, data.Catalog,
                SnapshotOrigin.Confirmation, UtcNow());
            if (order.Snapshot is null)
                return [new("Snapshot", "Order_SnapshotFailed")];
        }

        // Repriced again after pinning and freezing, so the saved totals follow the frozen state.
        data.Reprice(order);
        order.UpdatedAtUtc = UtcNow();
        await db.SaveChangesAsync(cancellationToken);
        return [];
    }

    /// <summary>The positions with unpinned materials, scanned against the order's own catalog and its problem.</summary>
    private static List<PositionPins> FindPins(Order order, OrderCatalog catalog)
        => FindPins(order, catalog.Catalog, catalog.Problem);

    /// <summary>
    /// Every position with unpinned materials, each with the reasons it cannot be pinned or, when
    /// there are none, the pins the catalog proposes. The same scan feeds the review before and
    /// the save after, so the two cannot disagree about what pinning would do.
    /// </summary>
    private static List<PositionPins> FindPins(
        Order order, ConstructionCatalog catalog, ValidationError? problem)
    {
        return order.OrderedItems
            .Where(i => !PositionCheck.UnpinnedMaterials(i).IsEmpty)
            .Select(i =>
            {
                IReadOnlyList<ValidationError> reasons = problem is not null
                    ? [problem] : PositionCheck.Reasons(i, catalog);
                return new PositionPins(
                    i.Id, i.Position, i.Name,
                    reasons.Count == 0
                        ? MaterialPinning.Propose(i.ReadConstruction(), catalog) : [],
                    reasons);
            })
            .ToList();
    }

    /// <summary>Applies the pins against the order's own catalog and its problem.</summary>
    private static IReadOnlyList<ValidationError> ApplyPins(
        Order order, OrderCatalog catalog, IReadOnlyList<PositionPins> shown)
        => ApplyPins(order, catalog.Catalog, shown, catalog.Problem);

    /// <summary>
    /// Pins the positions that were shown and returns the errors. Every position still pinnable
    /// must appear in what was shown with the same pins, and nothing else: a position that
    /// changed between the scan and this save is refused rather than pinned silently.
    /// </summary>
    private static IReadOnlyList<ValidationError> ApplyPins(
        Order order, ConstructionCatalog catalog, IReadOnlyList<PositionPins> shown,
        ValidationError? problem = null)
    {
        // Positions with reasons and no proposed pins are left out on both sides, so only what
        // could actually be pinned is compared.
        List<PositionPins> found = [.. FindPins(order, catalog, problem).Where(p => p.Pins.Count > 0)];
        Dictionary<int, PositionPins> expected = shown.Where(p => p.Pins.Count > 0)
            .ToDictionary(p => p.ItemId);
        // The counts must match and every found position must be shown with the same pins in the
        // same order; a position pinnable now but not offered, or offered with other pins, refuses
        // the whole save and pins nothing.
        if (found.Count != expected.Count || found.Any(p =>
                !expected.TryGetValue(p.ItemId, out PositionPins? e) || !e.Pins.SequenceEqual(p.Pins)))
            return [new("Items", "Order_PinsChanged")];

        // Pinning starts only after the whole comparison passed, so a refusal leaves every
        // position untouched.
        foreach (PositionPins pins in found)
            PinMaterials(order.Items.Single(i => i.Id == pins.ItemId), catalog);

        return [];
    }

    /// <summary>Pins every material reference in the position's construction; an unreadable construction is left as it is.</summary>
    private static void PinMaterials(OrderItem item, ConstructionCatalog catalog)
    {
        try
        {
            Construction c = item.ReadConstruction();
            // The construction is written back only when pinning changed something.
            if (MaterialPinning.Pin(c, catalog)) item.SetConstruction(c);
        }
        catch (ConstructionFormatException) { }
    }

    /// <summary>
    /// The copy shortcut: a new order made from the original, dated today, with the next number
    /// of this year. Repriced at copy time.
    /// </summary>
    public async Task<int> CopyAsync(int orderId, CancellationToken cancellationToken = default)
    {
        await using RalraRaDbContext db = await dbFactory.CreateDbContextAsync(cancellationToken);

        Order source = await db.Orders.AsNoTracking()
            .Include(o => o.Items)
            .SingleAsync(o => o.Id == orderId, cancellationToken);

        DateOnly today = Today;
        // The number is taken from today's year, not from the source order's date.
        string number = await NextNumberAsync(db, today.Year, cancellationToken);
        Order copy = source.CopyAsDraft(number, today, UtcNow());
        // The copy points at its customer by id only, so saving does not insert or attach a
        // customer object.
        copy.Customer = null!;

        (await PricingData.LoadAsync(db, cancellationToken)).Reprice(copy);
        db.Orders.Add(copy);
        await db.SaveChangesAsync(cancellationToken);
        return copy.Id;
    }

    /// <summary>
    /// Deletes an order. True once the row is gone, so deleting one that is not there has landed;
    /// false when its status does not allow deletion or it has a payment on it, and the caller
    /// re-reads rather than assumes.
    /// </summary>
    public async Task<bool> DeleteAsync(int orderId, CancellationToken cancellationToken = default)
    {
        await using RalraRaDbContext db = await dbFactory.CreateDbContextAsync(cancellationToken);

        Order? order = await db.Orders.SingleOrDefaultAsync(o => o.Id == orderId, cancellationToken);
        // A missing order counts as deleted, so a repeated delete reports success.
        if (order is null) return true;

        // An order with any payment, voided or not, cannot be deleted.
        if (!OrderStatusRules.CanDelete(order.Status)
            || await db.OrderPayments.AnyAsync(p => p.OrderId == orderId, cancellationToken))
            return false;

        db.Orders.Remove(order);
        await db.SaveChangesAsync(cancellationToken);
        return true;
    }

    /// <summary>
    /// One new position on an editable order, with its fixed price and its extras. Its materials
    /// are pinned to the current catalog and the order is repriced.
    /// </summary>
    public async Task<OrderItem> AddItemAsync(int orderId, OrderItem item, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(item);

        await using RalraRaDbContext db = await dbFactory.CreateDbContextAsync(cancellationToken);

        Order order = await db.Orders.Include(o => o.Items).SingleAsync(o => o.Id == orderId, cancellationToken);
        // Throws rather than returning errors, so a lock won since the screen opened reaches the
        // caller as an exception.
        if (!order.IsEditable) throw new OrderLockedException(order.Number);

        var row = new OrderItem();
        CopyItem(item, row);
        row.FixedUnitPrice = item.FixedUnitPrice;
        MergeExtras(db, item.Extras, row.Extras);
        order.AddItem(row);
        order.UpdatedAtUtc = UtcNow();

        // Pinned on the way in against the current catalog.
        PricingData data = await PricingData.LoadAsync(db, cancellationToken);
        // Pinning happens before repricing so the new position is priced on its pinned materials.
        PinMaterials(row, data.Catalog);

        data.Reprice(order);
        await db.SaveChangesAsync(cancellationToken);
        return row;
    }

    /// <summary>
    /// Saves one edited position's name, note, quantity, construction, size and thumbnail; it
    /// keeps its place. Its materials are pinned to the current catalog and the order is repriced.
    /// The locked error names a lock won between opening and confirming.
    /// </summary>
    public async Task UpdateItemAsync(OrderItem item, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(item);

        await using RalraRaDbContext db = await dbFactory.CreateDbContextAsync(cancellationToken);

        Order order = await db.Orders.Include(o => o.Items)
            .SingleAsync(o => o.Items.Any(i => i.Id == item.Id), cancellationToken);
        if (!order.IsEditable) throw new OrderLockedException(order.Number);

        OrderItem row = order.Items.Single(i => i.Id == item.Id);
        int position = row.Position; // the position keeps its place
        CopyItem(item, row);
        // The copy overwrites the position, so the stored one is put back.
        row.Position = position;
        order.UpdatedAtUtc = UtcNow();

        PricingData data = await PricingData.LoadAsync(db, cancellationToken);
        PinMaterials(row, data.Catalog);

        data.Reprice(order);
        await db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>The orders that may still be edited, in the list's order.</summary>
    public async Task<IReadOnlyList<OrderSummary>> ListEditableAsync(CancellationToken cancellationToken = default)
        => (await ListAsync(cancellationToken)).Where(o => OrderStatusRules.IsEditable(o.Status)).ToList();

    /// <summary>
    /// The next number in the given year, worked out from the numbers that already carry that
    /// year's prefix.
    /// </summary>
    private static async Task<string> NextNumberAsync(RalraRaDbContext db, int year, CancellationToken cancellationToken)
    {
        string prefix = OrderNumbers.YearPrefix(year);
        var existing = await db.Orders
            .Where(o => o.Number.StartsWith(prefix))
            .Select(o => o.Number)
            .ToListAsync(cancellationToken);
        // Only numbers with this year's prefix are looked at, so each year counts on its own.
        return OrderNumbers.Next(year, existing);
    }

    /// <summary>Copies the editable fields of a position.</summary>
    private static void CopyItem(OrderItem source, OrderItem target)
    {
        target.Position = source.Position;
        target.Name = source.Name.Trim();
        target.Note = string.IsNullOrWhiteSpace(source.Note) ? null : source.Note.Trim();
        // Quantity is held between 1 and 10,000: 0 becomes 1 and 25,000 becomes 10,000.
        target.Quantity = Math.Clamp(source.Quantity, 1, 10_000);
        target.ConstructionJson = source.ConstructionJson;
        target.WidthMm = source.WidthMm;
        target.HeightMm = source.HeightMm;
        target.Thumbnail = source.Thumbnail;
    }

    /// <summary>
    /// Puts an owner's extras down under its row without taking the ids along. A line the screen
    /// still holds keeps its id and is updated in place; the ones it dropped are deleted. The
    /// lines are numbered from one in their shown order.
    /// </summary>
    private static void MergeExtras(RalraRaDbContext db, List<OrderExtra> source, List<OrderExtra> target)
    {
        var keep = source.Where(e => e.Id != 0).Select(e => e.Id).ToHashSet();
        // Only rows that already exist in the database are removed through the context; an
        // untracked line with id zero has nothing to delete and is only taken off the list below.
        db.OrderExtras.RemoveRange(target.Where(e => e.Id != 0 && !keep.Contains(e.Id)).ToList());
        // This also clears any line with id zero still in the target, so the loop below rebuilds
        // new lines from the source alone and never duplicates them.
        target.RemoveAll(e => !keep.Contains(e.Id));

        var position = 1;
        // Lines are taken in their shown order and renumbered from one, so gaps or duplicates in
        // the screen's positions never reach the database: shown positions 2, 5, 5 become 1, 2, 3.
        foreach (OrderExtra extra in source.OrderBy(e => e.Position))
        {
            OrderExtra? existing = extra.Id == 0 ? null : target.SingleOrDefault(e => e.Id == extra.Id);
            if (existing is null)
            {
                existing = new OrderExtra();
                target.Add(existing);
            }
            existing.CopyFrom(extra);
            existing.Position = position++;
        }
    }
}
