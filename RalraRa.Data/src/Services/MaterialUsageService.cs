/*
 * Provides database-wide operations on catalog materials: finding the orders that use a material
 * or an extra-item code, listing the profiles tied to a reinforcement, counting colour prices,
 * archiving items, choosing default hardware and renaming codes. Instance methods each create
 * their own context from the factory and dispose it before returning. The two static rename
 * methods instead edit tracked entities on a context the caller supplies and do not save their own
 * changes, so the caller must save afterwards. Code comparison uses ConstructionCatalog.SameCode
 * in memory, so candidate rows are loaded first and filtered afterwards.
 */
using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;
using RalraRa.Core.Cutting;
using RalraRa.Core.Orders;
using RalraRa.Core.Snapshots;

namespace RalraRa.Data.Services;

/// <summary>
/// Работа с материалами на уровне всей базы: учёт использования и переименование.
/// </summary>
public sealed class MaterialUsageService
{
    /// <summary>
    /// Every instance method opens and disposes its own context from this factory, so calls share
    /// no tracked state.
    /// </summary>
    private readonly IDbContextFactory<RalraRaDbContext> _dbFactory;

    public MaterialUsageService(IDbContextFactory<RalraRaDbContext> dbFactory)
    {
        _dbFactory = dbFactory;
    }

    public async Task<IReadOnlyList<OrderUse>> FindOrdersAsync(
        MaterialKind kind, string code,
        CancellationToken cancellationToken = default)
    {
        await using RalraRaDbContext db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        // The matching rule for each construction comes from MaterialUsage.Uses.
        // ProfileUsageService does the order lookup.
        return await ProfileUsageService.FindOrdersAsync(
            db,
            c => MaterialUsage.Uses(c, kind, code),
            cancellationToken);
    }

    /// <summary>
    /// Заказы, в дополнительных позициях которых (у позиций заказа
    /// или в шапке) указан этот код.
    /// </summary>
    public async Task<IReadOnlyList<OrderUse>> FindExtraOrdersAsync(
        string code,
        CancellationToken cancellationToken = default)
    {
        await using RalraRaDbContext db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        // The database filter only drops null codes. SameCode then runs in memory, so every extra
        // that has any code is read.
        var withCode = await db.OrderExtras.AsNoTracking()
            .Where(e => e.Code != null)
            .ToListAsync(cancellationToken);
        var extras = withCode
            .Where(e => ConstructionCatalog.SameCode(e.Code, code))
            .ToList();

        // An extra sits either on an order item or on the order header. OfType<int> drops the null
        // ids, so each extra adds to just the set for where it sits.
        HashSet<int> items = extras
            .Select(e => e.OrderItemId)
            .OfType<int>()
            .ToHashSet();
        HashSet<int> orders = extras
            .Select(e => e.OrderId)
            .OfType<int>()
            .ToHashSet();

        // An order matches through a header extra or through any item with a matching extra. If
        // both sets are empty, no order is returned.
        var rows = await db.Orders.AsNoTracking()
            .Where(
                o => orders.Contains(o.Id)
                    || o.Items.Any(i => items.Contains(i.Id)))
            .Select(o => new { o.Id, o.Number, o.Status })
            .ToListAsync(cancellationToken);

        // Ordinal sorting compares character by character, so "A10" comes before "A9".
        return rows
            .Select(o => new OrderUse(o.Id, o.Number, o.Status))
            .OrderBy(o => o.Number, StringComparer.Ordinal)
            .ToList();
    }

    public static async Task RenameExtraAsync(
        RalraRaDbContext db,
        string oldCode,
        string newCode,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(db);

        // Tracking is left on so the new codes reach the caller's SaveChanges. Nothing is saved
        // here.
        var withCode = await db.OrderExtras
            .Where(e => e.Code != null)
            .ToListAsync(cancellationToken);
        var extras = withCode
            .Where(e => ConstructionCatalog.SameCode(e.Code, oldCode))
            .ToList();
        foreach (var extra in extras)
        {
            extra.Code = newCode;
        }
    }

    public async Task<IReadOnlyList<string>> FindReinforcedProfilesAsync(
        int reinforcementId,
        CancellationToken cancellationToken = default)
    {
        await using RalraRaDbContext db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        var profiles = await db.Profiles
            .AsNoTracking()
            .Where(p => p.ReinforcementId == reinforcementId)
            .Select(p => new { System = p.ProfileSystem.Code, p.Code })
            .ToListAsync(cancellationToken);

        // Each label has the form "System / Code" and the list is sorted ignoring case.
        return profiles
            .Select(p => p.System + " / " + p.Code)
            .Order(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>Сколько цен профилей ссылается на этот цвет.</summary>
    public async Task<int> CountColorPricesAsync(
        int colorId,
        CancellationToken cancellationToken = default)
    {
        await using RalraRaDbContext db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        return await db.Set<ProfileColorPrice>().CountAsync(
            p => p.ColorId == colorId,
            cancellationToken);
    }

    /// <summary>
    /// Убрать или вернуть элемент каталога материалов в работу.
    /// </summary>
    public async Task SetArchivedAsync<T>(
        int id, bool archived,
        CancellationToken cancellationToken = default)
        where T : class, ICatalogMaterial
    {
        await using RalraRaDbContext db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        // SingleAsync throws if no item of type T has this id.
        T item = await db.Set<T>().SingleAsync(
            m => m.Id == id, cancellationToken);
        item.IsArchived = archived;
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task SetHardwareArchivedAsync(
        int id, bool archived,
        CancellationToken cancellationToken = default)
    {
        await using RalraRaDbContext db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        // The whole hardware list is loaded because the default-hardware rules look at every
        // entry. Single throws if the id is absent.
        List<Hardware> all =
            await db.Hardware.ToListAsync(cancellationToken);
        Hardware item = all.Single(h => h.Id == id);
        item.IsArchived = archived;
        // After the archive flag changes, AssignNewcomer revisits which hardware is the default,
        // given the full list and the changed item.
        DefaultHardware.AssignNewcomer(all, item);
        await DefaultProfileStore.SaveAsync(db, cancellationToken);
    }

    public async Task SetDefaultHardwareAsync(
        int id,
        CancellationToken cancellationToken = default)
    {
        await using RalraRaDbContext db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        List<Hardware> all =
            await db.Hardware.ToListAsync(cancellationToken);
        // Assign receives the full list together with the chosen item and sets the defaults across
        // it before saving.
        DefaultHardware.Assign(all, all.Single(h => h.Id == id));
        await DefaultProfileStore.SaveAsync(db, cancellationToken);
    }

    public static async Task RenameAsync(
        RalraRaDbContext db,
        MaterialKind kind,
        string oldCode,
        string newCode,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(db);

        // Order items are renamed first, then frozen snapshots, both through ProfileUsageService
        // with a kind-specific rename. Offcuts are handled below.
        await ProfileUsageService.ChangeItemsAsync(
            db,
            c => MaterialUsage.Rename(c, kind, oldCode, newCode),
            cancellationToken);
        await ProfileUsageService.ChangeSnapshotsAsync(
            db,
            f => FrozenCatalogBuilder.RenameMaterial(f, kind, oldCode, newCode),
            cancellationToken);

        // Offcuts are bars only (profile, bead, reinforcement), so no offcut holds a glass code.
        // Остатки армирования хранят код армирования.
        if (kind == MaterialKind.Reinforcement)
        {
            // Only reinforcement offcuts are loaded. The old code is matched in memory with
            // SameCode and replaced on the tracked rows, which the caller saves.
            List<Offcut> bars = await db.Offcuts
                .Where(o => o.Kind == CutMaterialKind.Reinforcement)
                .ToListAsync(cancellationToken);
            foreach (Offcut o in bars.Where(
                o => ConstructionCatalog.SameCode(o.Code, oldCode)))
            {
                o.Code = newCode;
            }
        }

        // Остальные остатки хранят код цвета.
        if (kind == MaterialKind.Color)
        {
            // Reinforcement offcuts carry no colour; the others are matched on ColorCode rather
            // than Code.
            List<Offcut> colored = await db.Offcuts
                .Where(o => o.Kind != CutMaterialKind.Reinforcement)
                .ToListAsync(cancellationToken);
            // Colour codes are compared with the same SameCode rule used for material codes. The
            // changes stay on the caller's context until it saves.
            foreach (Offcut o in colored.Where(
                o => ConstructionCatalog.SameCode(o.ColorCode, oldCode)))
            {
                o.ColorCode = newCode;
            }
        }
    }
}
