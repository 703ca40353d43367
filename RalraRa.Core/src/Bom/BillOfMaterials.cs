using RalraRa.Core.Common;
using RalraRa.Core.Pricing;

namespace RalraRa.Core.Bom;

/// <summary>
/// The priced bill of materials of a construction: its lines, the warnings raised while
/// building it, and totals per group and overall in one currency.
/// </summary>
public sealed class BillOfMaterials
{
    /// <summary>
    /// Lines and warnings are kept as passed; the totals below are recomputed from Lines on every
    /// call.
    /// </summary>
    public BillOfMaterials(Currency currency, IReadOnlyList<BomLine> lines,
        IReadOnlyList<ValidationError> warnings)
    {
        Currency = currency;
        Lines = lines;
        Warnings = warnings;
    }

    public Currency Currency { get; }

    public bool HasInvalidSizes { get; init; }

    public IReadOnlyList<BomLine> Lines { get; }

    public IReadOnlyList<ValidationError> Warnings { get; }

    /// <summary>
    /// False as soon as any line has no price; Total and GroupTotal still return a figure, counting
    /// such lines as zero.
    /// </summary>
    public bool IsPriceComplete => Lines.All(l => l.TotalPrice is not null);

    public IEnumerable<BomLine> InGroup(BomGroup group)
        => Lines.Where(l => l.Group == group);

    public Money GroupTotal(BomGroup group) => Sum(InGroup(group));

    /// <summary>
    /// An empty bill totals zero in the bill's currency.
    /// </summary>
    public Money Total => Sum(Lines);

    /// <summary>Sums the line totals; an unpriced line counts as zero.</summary>
    private Money Sum(IEnumerable<BomLine> lines)
        => new(lines.Sum(l => l.TotalPrice?.Amount ?? 0m), Currency);
}
