using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Cutting;
using RalraRa.Core.Orders;
using RalraRa.Core.Pricing;

namespace RalraRa.Data.Services;

/// <summary>
/// Cuts-module data access: the order board, the available offcuts, the plan itself and the
/// confirmed run with its consumption. CRUD over its own screens, scoped through
/// <see cref="PricingData"/> so the cutlists rebuild off the live catalog every time the
/// screen is opened.
/// </summary>
public sealed class CuttingService
{
    public Func<DateTime> UtcNow { get; init; } = () => DateTime.UtcNow;

    private readonly IDbContextFactory<RalraRaDbContext> _dbFactory;

    public CuttingService(IDbContextFactory<RalraRaDbContext> dbFactory) => _dbFactory = dbFactory;

    /// <summary>
    /// Statuses that may be put on a cutting list.
    /// </summary>
    public static readonly OrderStatus[] CuttableStatuses =
        { OrderStatus.Confirmed, OrderStatus.InProduction };

    /// <summary>
    /// The board is the whole working queue, not a page of it, so these carry neither Skip
    /// nor Take.
    /// </summary>
    public async Task<IReadOnlyList<CuttingOrderRow>> ListOrdersAsync(
        CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        // Any order that appears on a confirmed run is flagged as already cut, whether or not it
        // is still cuttable.
        var queued = await db.CuttingRunOrders
            .Select(r => r.OrderId)
            .Distinct()
            .ToListAsync(cancellationToken);
        var cut = queued.ToHashSet();

        var rows = await db.Orders
            .AsNoTracking()
            .Where(o => CuttableStatuses.Contains(o.Status)
                && o.Snapshot != null
                && o.Snapshot.Json != "{}")
            .Select(o => new
            {
                o.Id, o.Number, o.Date, CustomerName = o.Customer.Name, o.Status,
                Pieces = o.Items.Sum(i => i.Quantity),
                o.CreatedAtUtc,
            })
            .ToListAsync(cancellationToken);

        // Ordering happens in memory after the query, oldest date first. Creation time and then id
        // break ties, so the order stays stable across loads.
        return rows
            .OrderBy(r => r.Date)
            .ThenBy(r => r.CreatedAtUtc)
            .ThenBy(r => r.Id)
            .Select(r => new CuttingOrderRow(r.Id, r.Number, r.Date, r.CustomerName, r.Status,
                r.Pieces, cut.Contains(r.Id)))
            .ToList();
    }

    /// <summary>The selectable stock lengths, for the picker.</summary>
    public async Task<IReadOnlyList<decimal>> AvailableLengthsAsync(
        CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        var pricing = await PricingData.LoadAsync(db, cancellationToken);
        return CuttingSettingsFactory.AllLengths(pricing.Catalog);
    }

    /// <summary>
    /// Material names by cut group: reinforcements by their code, profiles by system and
    /// profile code.
    /// </summary>
    public async Task<Func<CutGroupKey, string?>> MaterialNamesAsync(
        CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        var pricing = await PricingData.LoadAsync(db, cancellationToken);

        // Codes are trimmed and upper-cased on both sides, so " ab " in the catalog matches "AB"
        // in a cut group. When a key repeats, the first catalog entry's name is used.
        var profiles = pricing.Catalog.Systems
            .SelectMany(s => s.Profiles.Select(p =>
                (Key: NormalizeCode(s.Code) + "|" + NormalizeCode(p.Code), p.Name)))
            .GroupBy(x => x.Key)
            .ToDictionary(g => g.Key, g => g.First().Name);
        var reinforcements = pricing.Catalog.Reinforcements
            .GroupBy(r => NormalizeCode(r.Code))
            .ToDictionary(g => g.Key, g => g.First().Name);

        // A code with no catalog entry yields null rather than throwing.
        return key => key.Kind == CutMaterialKind.Reinforcement
            ? reinforcements.GetValueOrDefault(NormalizeCode(key.Code))
            : profiles.GetValueOrDefault(NormalizeCode(key.SystemCode) + "|" + NormalizeCode(key.Code));
    }

    /// <summary>
    /// Every position that will not come out of the plan, with why.
    /// </summary>
    public async Task<IReadOnlyList<PositionFailure>> FindFailuresAsync(
        IReadOnlyCollection<int> orderIds,
        CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        var orders = await LoadOrdersAsync(db, orderIds, cancellationToken);
        var pricing = await PricingData.LoadAsync(db, cancellationToken);

        return [.. orders.SelectMany(o =>
            PositionCheck.Failures(o, pricing.CatalogOf(o)))];
    }

    /// <summary>
    /// Positions cutting accepted without validation, and so left unpinned. Kept apart from
    /// <see cref="FindFailuresAsync"/>: a failure is a position the plan cannot cut, an
    /// unpinned one is still cut.
    /// </summary>
    public async Task<IReadOnlyList<UnpinnedPosition>> FindUnpinnedAsync(
        IReadOnlyCollection<int> orderIds,
        CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        var orders = await LoadOrdersAsync(db, orderIds, cancellationToken);

        return orders
            .SelectMany(PositionCheck.Unpinned)
            .ToList();
    }

    /// <summary>
    /// Builds the plan for the given orders onto the requested stock lengths (absent means
    /// every selectable one). The failures ride along as a result property, never a thrown
    /// exception, so the screen lists them next to the plan.
    /// </summary>
    public async Task<CuttingPlanResult> PlanAsync(
        IReadOnlyCollection<int> orderIds,
        IReadOnlyCollection<decimal>? stockLengths = null,
        CuttingLimits? limits = null,
        CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        var orders = await LoadOrdersAsync(db, orderIds, cancellationToken);
        var pricing = await PricingData.LoadAsync(db, cancellationToken);
        // Catalogs are keyed by order number ignoring case. Two selected orders whose numbers
        // differ only in case make ToDictionary throw.
        var catalogs = orders.ToDictionary(
            o => o.Number,
            pricing.CatalogOf,
            StringComparer.OrdinalIgnoreCase);
        var offcuts = await db.Offcuts
            .AsNoTracking()
            .ToListAsync(cancellationToken);
        IReadOnlyList<StockOffcut> stock = offcuts
            .Select(o => o.ToStock())
            .ToList();

        // Every non-GEL currency gets a rate. One missing from the pricing data is taken as 1:1 to
        // GEL.
        var rates = Enum.GetValues<Currency>()
            .Where(c => c != Currency.GEL)
            .ToDictionary(c => c, c => pricing.RatesToGel.GetValueOrDefault(c, 1m));
        var jobs = CuttingRules.JobsFor(orders, catalogs, rates).ToList();

        // Outdated-rules warnings come first, ordered by order number.
        var outdated = orders
            .Where(o => catalogs[o.Number].IsOutdated)
            .OrderBy(o => o.Number, StringComparer.Ordinal)
            .Select(o => new ValidationError("Cutting", "Cutting_RulesOutdated", o.Number));

        // Kerf, trim, minimum offcut and bar lengths come from the catalog as it stands, as the
        // frozen copies keep none of them; a system found only in an order's catalog falls back to that.
        var resolver = CuttingSettingsFactory.Build(
            catalogs.Select(c => KeyValuePair.Create(c.Key, c.Value.Catalog))
                .Prepend(new(string.Empty, pricing.Catalog)).ToDictionary(),
            stockLengths);
        // Planning runs on the thread pool to keep the caller responsive. The token only stops it
        // before it starts, not midway.
        var plan = await Task.Run(
            () => CuttingPlanner.Plan(jobs, resolver, stock, limits), cancellationToken);

        var failures = orders
            .SelectMany(o => PositionCheck.Failures(o, pricing.CatalogOf(o)))
            .ToList();
        var unpinned = orders.SelectMany(PositionCheck.Unpinned);
        var warnings = outdated
            .Concat(failures.Select(f => f.ToWarning()))
            .Concat(unpinned.Select(u => u.ToWarning()))
            .ToList();

        return new CuttingPlanResult(
            plan,
            orders.Select(o => o.Id).ToList(),
            orders.Select(o => o.Number).ToList(),
            warnings,
            failures,
            unpinned.ToList())
        {
            Copies = orders.ToDictionary(o => o.Id, o => o.Snapshot?.Json ?? string.Empty),
        };
    }

    /// <summary>
    /// Confirms a plan: writes the run and its consumption, deletes the offcuts that were
    /// cut from and registers the remainders that are worth keeping, and puts the orders on
    /// the list.
    /// </summary>
    public async Task<IReadOnlyList<ValidationError>> ConfirmAsync(
        CuttingPlanResult result,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(result);
        // An empty plan is rejected before opening a context or a transaction.
        if (result.OrderIds.Count == 0)
        {
            return [new ValidationError("Cutting", "Cutting_NoOrders")];
        }

        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        // The status changes, offcut removals, new remainders and the run record commit together,
        // and any early return disposes the transaction uncommitted, so a rejected plan leaves the
        // stock and orders untouched.
        await using var tx = await db.Database.BeginTransactionAsync(cancellationToken);

        var orders = await db.Orders
            .Include(o => o.Snapshot)
            .Where(o => result.OrderIds.Contains(o.Id))
            .ToListAsync(cancellationToken);
        // An order that vanished, left the cuttable statuses or was edited since planning
        // invalidates the plan.
        if (orders.Count != result.OrderIds.Distinct().Count()
            || orders.Any(o => !CuttableStatuses.Contains(o.Status)
                || (result.Copies.TryGetValue(o.Id, out var copy)
                    && copy != (o.Snapshot?.Json ?? string.Empty))))
        {
            return [new ValidationError("Cutting", "Cutting_OrdersChanged")];
        }

        var usedIds = result.Plan.UsedOffcuts
            .Select(o => o.Id)
            .Distinct()
            .ToList();
        var used = await db.Offcuts
            .Where(o => usedIds.Contains(o.Id))
            .ToListAsync(cancellationToken);
        // Any planned offcut already consumed or deleted since planning fails the whole
        // confirmation before anything is written, so stock is never counted twice.
        if (used.Count != usedIds.Count)
        {
            return [new ValidationError("Cutting", "Cutting_OffcutsChanged")];
        }

        var now = UtcNow();
        // Used offcuts are removed whole. Whatever is left of them comes back only as a new
        // remainder row below.
        db.Offcuts.RemoveRange(used);
        foreach (var group in result.Plan.Groups)
        {
            foreach (var bar in group.Bars.Where(b => b.NewOffcutLengthMm is not null))
            {
                // The remainder records every order that had a labelled piece on its bar, as
                // ordinal-sorted distinct numbers, e.g. "A-12, A-9". Unlabelled pieces are
                // skipped, and a bar with none gets a null source rather than an empty string.
                var source = string.Join(", ", bar.Pieces
                    .Select(p => p.Piece.Label?.OrderNumber)
                    .OfType<string>()
                    .Distinct()
                    .Order(StringComparer.Ordinal));
                db.Offcuts.Add(Offcut.FromRemainder(
                    group.Key,
                    bar.NewOffcutLengthMm!.Value,
                    source.Length == 0 ? null : source,
                    now));
            }
        }

        var settings = await db.CompanySettings
            .AsNoTracking()
            .FirstOrDefaultAsync(cancellationToken) ?? new CompanySettings();
        // Only Confirmed orders change status. Orders already InProduction are put on the run as
        // they are.
        foreach (var order in orders.Where(o => o.Status == OrderStatus.Confirmed))
        {
            order.ChangeStatus(OrderStatus.InProduction, settings.VatTerms, now);
            order.UpdatedAtUtc = now;
        }

        var numbers = string.Join(", ", orders
            .Select(o => o.Number)
            .Order(StringComparer.Ordinal));
        db.CuttingRuns.Add(new CuttingRun
        {
            ConfirmedAtUtc = now,
            OrderNumbers = numbers.Length > 500 ? numbers[..500] : numbers,
            NewBarCount = result.Plan.Groups.Sum(g => g.NewBarCount),
            WasteMm = result.Plan.Groups.Sum(g => g.WasteMm),
            PlanJson = CuttingPlanSerializer.Serialize(result.Plan, result.Failures),
            Orders = orders.Select(o => new CuttingRunOrder { OrderId = o.Id }).ToList(),
        });

        await db.SaveChangesAsync(cancellationToken);
        await tx.CommitAsync(cancellationToken);
        return [];
    }

    /// <summary>The offcut stock, grouped by material and longest first.</summary>
    public async Task<IReadOnlyList<Offcut>> ListOffcutsAsync(
        CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        var offcuts = await db.Offcuts
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        return offcuts
            .OrderBy(o => o.Key, Comparer<CutGroupKey>.Create(CutGroupKey.Compare))
            .ThenByDescending(o => o.LengthMm)
            .ThenBy(o => o.Id)
            .ToList();
    }

    /// <summary>Adds or updates an offcut after validating it.</summary>
    public async Task<IReadOnlyList<ValidationError>> SaveOffcutAsync(
        Offcut offcut,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(offcut);
        var errors = offcut.Validate();
        if (errors.Count > 0)
        {
            return errors;
        }

        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        // Id 0 means a new offcut. A nonzero id that no longer exists is also inserted, as a new
        // row with a fresh id.
        var row = offcut.Id == 0
            ? null
            : await db.Offcuts.SingleOrDefaultAsync(o => o.Id == offcut.Id, cancellationToken);
        if (row is null)
        {
            row = new Offcut { CreatedAtUtc = UtcNow() };
            db.Offcuts.Add(row);
        }

        // Reinforcements carry neither a system nor a colour.
        var isReinforcement = offcut.Kind == CutMaterialKind.Reinforcement;
        row.Kind = offcut.Kind;
        // Blank optional fields are stored as null, not as whitespace, and Code is only trimmed.
        row.SystemCode = isReinforcement ? null : Clean(offcut.SystemCode);
        row.Code = offcut.Code.Trim();
        row.ColorCode = isReinforcement ? null : Clean(offcut.ColorCode);
        row.LengthMm = offcut.LengthMm;
        row.SourceOrderNumber = Clean(offcut.SourceOrderNumber);
        row.Note = Clean(offcut.Note);

        await db.SaveChangesAsync(cancellationToken);
        // The generated id is written back so that a second save updates the row rather than
        // adding another.
        offcut.Id = row.Id;
        return [];
    }

    public async Task DeleteOffcutAsync(int id, CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        // The delete runs straight in the database without loading the row. An unknown id deletes
        // nothing and raises no error.
        await db.Offcuts
            .Where(o => o.Id == id)
            .ExecuteDeleteAsync(cancellationToken);
    }

    /// <summary>The given orders with their items and snapshot, read without tracking.</summary>
    private static Task<List<Order>> LoadOrdersAsync(
        RalraRaDbContext db, IReadOnlyCollection<int> orderIds, CancellationToken cancellationToken)
        => db.Orders
            .AsNoTracking()
            .Include(o => o.Items)
            .Include(o => o.Snapshot)
            .Where(o => orderIds.Contains(o.Id))
            .ToListAsync(cancellationToken);

    private static string? Clean(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Null becomes an empty string, so missing system and profile codes still build a key like
    /// "|CODE".
    /// </summary>
    internal static string NormalizeCode(string? code) =>
        code?.Trim().ToUpperInvariant() ?? string.Empty;
}
