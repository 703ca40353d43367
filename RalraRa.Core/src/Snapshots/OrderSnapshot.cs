using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;

namespace RalraRa.Core.Snapshots;

/// <summary>How an order's snapshot stands against the current catalog.</summary>
public enum SnapshotState
{
    /// <summary>A frozen order without a readable snapshot.</summary>
    Missing,
    /// <summary>The snapshot calculates the order differently from the current catalog.</summary>
    Outdated,
    /// <summary>The snapshot was brought up to date with the catalog.</summary>
    Resynchronized,
}

/// <summary>
/// The catalog an order with frozen prices was calculated with, stored as JSON beside the order.
/// </summary>
public class OrderSnapshot
{
    public int Id { get; set; }
    public int OrderId { get; set; }
    public string Json { get; set; } = "{}";
    public SnapshotOrigin Origin { get; set; }
    public DateTime TakenAtUtc { get; set; }

    /// <exception cref="FrozenCatalogFormatException">The body cannot be read.</exception>
    public FrozenCatalog Read() => FrozenCatalogSerializer.Deserialize(Json);

    public void Write(FrozenCatalog catalog) => Json = FrozenCatalogSerializer.Serialize(catalog);

    /// <summary>The frozen entries every readable position of the order uses.</summary>
    public static FrozenCatalog TakeCatalog(Order order, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(order);
        var constructions = new List<Construction>();
        // An unreadable position has no materials to freeze; it fails the same way either side.
        foreach (var item in order.OrderedItems)
        {
            try { constructions.Add(item.ReadConstruction()); }
            catch (ConstructionFormatException) { }
        }
        return FrozenCatalogBuilder.Take(constructions, catalog);
    }

    /// <summary>
    /// A snapshot of the order against <paramref name="catalog"/>, or null when the restored
    /// snapshot would calculate any position differently from the catalog itself.
    /// </summary>
    public static OrderSnapshot? TryTake(Order order, ConstructionCatalog catalog, SnapshotOrigin origin, DateTime nowUtc)
    {
        var frozen = TakeCatalog(order, catalog);
        if (!PositionCalculation.IsIdentical(order, catalog, FrozenCatalogBuilder.Restore(frozen)))
            return null;
        var snapshot = new OrderSnapshot { OrderId = order.Id, Origin = origin, TakenAtUtc = nowUtc };
        snapshot.Write(frozen);
        return snapshot;
    }
}

/// <summary>
/// The catalog an order is calculated with: its snapshot while the prices are frozen, else the
/// current catalog. A frozen order without a readable snapshot falls back to the current catalog
/// and carries the <see cref="Problem"/>.
/// </summary>
public sealed class OrderCatalog
{
    private OrderCatalog(ConstructionCatalog catalog, ValidationError? problem, IReadOnlyList<CalculationChange> changes)
    {
        Catalog = catalog;
        Problem = problem;
        Changes = changes;
    }

    public ConstructionCatalog Catalog { get; }

    public ValidationError? Problem { get; }

    /// <summary>What the current catalog would change in the order's calculation.</summary>
    public IReadOnlyList<CalculationChange> Changes { get; }

    public bool IsOutdated => Changes.Count > 0;

    public static OrderCatalog For(Order order, ConstructionCatalog current)
    {
        ArgumentNullException.ThrowIfNull(order);
        ArgumentNullException.ThrowIfNull(current);
        if (!order.IsPriceFrozen)
            return new(current, null, []);
        if (order.Snapshot is null)
            return new(current, new ValidationError("Snapshot", "Order_SnapshotMissing", order.Number), []);
        ConstructionCatalog frozen;
        try { frozen = FrozenCatalogBuilder.Restore(order.Snapshot.Read()); }
        catch (FrozenCatalogFormatException)
        {
            return new(current, new ValidationError("Snapshot", "Order_SnapshotUnreadable", order.Number), []);
        }
        return new(frozen, null, PositionCalculation.Compare(order, frozen, current));
    }
}

/// <summary>
/// One difference in a position's calculation between two catalogs: a BOM line (old and new), a
/// material value (code, old and new text), the drawing, or the position's failure.
/// </summary>
public sealed record CalculationChange(
    int Position,
    CalculationChangeKind Kind,
    Bom.BomLine? Old,
    Bom.BomLine? New,
    string? Code,
    string? OldText,
    string? NewText);
