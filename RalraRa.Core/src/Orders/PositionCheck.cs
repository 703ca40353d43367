using RalraRa.Core.Bom;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;
using RalraRa.Core.Pricing;
using RalraRa.Core.Snapshots;

namespace RalraRa.Core.Orders;

/// <summary>Checks an order's positions for unpinned materials and for problems that stop them building.</summary>
public static class PositionCheck
{
    /// <param name="order">The order to check.</param>
    /// <returns>The unpinned positions, in order (empty when all are pinned).</returns>
    public static IReadOnlyList<UnpinnedPosition> Unpinned(Order order)
    {
        ArgumentNullException.ThrowIfNull(order);
        // A position is listed only when its construction has at least one unpinned code;
        // IsEditable is carried so callers can tell which listed orders can still be changed.
        return order.OrderedItems
            .Select(i => new UnpinnedPosition(order.Number, i.Position,
                UnpinnedMaterials(i), order.IsEditable))
            .Where(u => !u.Materials.IsEmpty)
            .ToList();
    }

    /// <summary>The codes one position's construction uses that are not yet pinned.</summary>
    public static UnpinnedMaterials UnpinnedMaterials(OrderItem item)
    {
        ArgumentNullException.ThrowIfNull(item);
        try
        {
            return MaterialPinning.Unpinned(item.ReadConstruction());
        }
        catch (ConstructionFormatException)
        {
            return Constructions.UnpinnedMaterials.None;
        }
    }

    /// <summary>Which of the order's positions have a problem.</summary>
    /// <param name="order">The order to check.</param>
    /// <param name="catalog">The snapshotted construction catalog.</param>
    /// <returns>The failures, in order (empty when all are fine).</returns>
    public static IReadOnlyList<PositionFailure> Failures(Order order, OrderCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(order);
        return order.OrderedItems
            .Select(i => Failure(order.Number, i, catalog))
            .OfType<PositionFailure>().ToList();
    }

    /// <summary>One position's problem, or <see langword="null"/> when it builds.</summary>
    public static PositionFailure? Failure(string orderNumber, OrderItem item, OrderCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(item);
        var reasons = Reasons(item, catalog);
        return reasons.Count == 0 ? null : new PositionFailure(orderNumber, item.Position, reasons);
    }

    /// <summary>A position's problem against the order's snapshotted catalog (empty if none).</summary>
    public static IReadOnlyList<ValidationError> Reasons(OrderItem item, OrderCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(catalog);
        // A catalog snapshot problem applies to every position alike, so it is returned alone
        // without reading the construction.
        return catalog.Problem is { } problem
            ? [problem]
            : Reasons(item, catalog.Catalog);
    }

    /// <summary>The reasons a position cannot build (empty when it builds).</summary>
    public static IReadOnlyList<ValidationError> Reasons(OrderItem item, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(item);
        ArgumentNullException.ThrowIfNull(catalog);

        Construction construction;
        try
        {
            construction = item.ReadConstruction();
        }
        catch (ConstructionFormatException)
        {
            return [new ValidationError("Position", "Order_PositionUnreadable")];
        }

        var analysis = ConstructionAnalyzer.Analyze(construction, catalog);
        var missing = MaterialUsage.Missing(analysis);
        // When materials are missing, only the blocking analyzer errors are kept alongside them,
        // and pricing is not attempted.
        if (missing is { Count: > 0 })
        {
            var errors = new List<ValidationError>();
            errors.AddRange(analysis.Errors.Where(
                e => BlockingKeys.Contains(e.MessageKey, StringComparer.Ordinal)));
            errors.AddRange(missing);
            return errors;
        }

        List<ValidationError> blocking;
        if (analysis.Geometry is null)
        {
            blocking = analysis.Errors.Where(e => BlockingKeys.Contains(e.MessageKey, StringComparer.Ordinal)).ToList();
            // Without geometry, the blocking errors are the reason; if there are none,
            // Bom_NoGeometry stands in so the list is never empty.
            return blocking.Count > 0 ? blocking : [new ValidationError("Position", "Bom_NoGeometry")];
        }

        // The probe prices in GEL with an empty rate table.
        var probe = BomCalculator.Calculate(construction, catalog,
            new BomPricing(new CurrencyConverter(new Dictionary<Currency, decimal>()), Currency.GEL));
        // A probe with no lines is treated the same as one with invalid sizes.
        return probe.Lines.Count is not 0 && !probe.HasInvalidSizes
            ? []
            : [new ValidationError("Position", "Order_PositionBadSize")];
    }

    /// <summary>The analyzer's errors that mean a position cannot be priced at all.</summary>
    private static readonly string[] BlockingKeys =
    [
        "Validation_Construction_SystemNotFound",
        "Validation_Construction_ProfileNotFound",
        "Validation_Construction_ProfileMissing",
        "Validation_Construction_SlidingSystemOnly",
        "Validation_Construction_FrameNotSliding",
    ];
}
