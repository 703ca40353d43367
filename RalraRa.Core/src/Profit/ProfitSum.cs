using RalraRa.Core.Orders;

namespace RalraRa.Core.Profit;

/// <summary>
/// Revenue against cost over a set of order lines, with unknown costs reported apart. Revenue is the
/// sum of <see cref="ProfitLine.Sale"/> across every line, known costs or not - an order is worth what
/// the client pays it, and whether the cost was entered is a detail of how well the cost card knows
/// its own materials. Only <see cref="KnownSale"/> and <see cref="Cost"/> feed <see cref="Profit"/>,
/// so an unknown cost neither inflates the profit nor disturbs the margin it is measured against, while
/// <see cref="UnknownSale"/> says how much of the revenue those two figures do not cover.
/// </summary>
/// <remarks>
/// One value serves cashflow headers, every profit-by-* group and a system's own subtotal - each is
/// this same arithmetic over a different set of lines, so the arithmetic is fully described by the lines.
/// </remarks>
public sealed record ProfitSum(decimal Sale, decimal KnownSale, decimal Cost, int Count, int UnknownCount)
{
    /// <summary>Nothing sold and costing nothing - the amount a group or a system that never appeared reports.</summary>
    public static readonly ProfitSum Empty = new(decimal.Zero, decimal.Zero, decimal.Zero, Count: 0, UnknownCount: 0);

    /// <summary>Sale that <see cref="Profit"/> does not cover - lines whose cost was not entered.</summary>
    public decimal UnknownSale => Sale - KnownSale;

    /// <summary>At least one line's cost is unknown, so the profit below is a lower bound.</summary>
    public bool HasUnknown => UnknownCount > 0;

    /// <summary>
    /// At least one line is costed. When this is not <c>true</c>, <see cref="Profit"/> and
    /// <see cref="MarginPercent"/> are genuinely undefined - both are built on zeros nobody entered -
    /// and must be shown as «—», not as a clean zero.
    /// </summary>
    public bool HasKnown => Count > UnknownCount;

    /// <summary>
    /// Kept margin - <see cref="KnownSale"/> less <see cref="Cost"/>. <c>null</c> when no line is
    /// costed, because subtracting zeros nobody entered and calling it a profit is how a report
    /// prints «0» where it had nothing honest to say.
    /// </summary>
    public decimal? Profit => HasKnown ? KnownSale - Cost : null;

    /// <summary>
    /// The margin measured against <b>sales</b> (маржа) - <c>Profit / KnownSale × 100</c>.
    /// <c>null</c> when there is no costed sale at all, where the division does not exist.
    /// </summary>
    public decimal? MarginPercent => KnownSale > decimal.Zero ? Profit / KnownSale * 100m : null;

    /// <summary>
    /// The mark-up over cost - <c>Profit / Cost × 100</c>, the figure owners read as «наценка». A
    /// different number from <see cref="MarginPercent"/>, and the one that needs a nonzero cost:
    /// <c>null</c> both when nothing is costed and when every measured line is free of material -
    /// there is nothing to mark up, and zero is not a markup.
    /// </summary>
    public decimal? MarkupOnCostPercent => Cost > decimal.Zero ? Profit / Cost * 100m : null;

    /// <summary>
    /// One line folded in - a line with a known cost credits the sale it carries and the cost it
    /// takes to make it; a line carrying no cost credits the sale alone and bumps
    /// <see cref="UnknownCount"/>, so the missing material is reported rather than booked as free.
    /// </summary>
    public ProfitSum Add(ProfitLine line) => line.Cost is { } cost
        ? new ProfitSum(Sale + line.Sale, KnownSale + line.Sale, Cost + cost, Count + 1, UnknownCount)
        : new ProfitSum(Sale + line.Sale, KnownSale, Cost, Count + 1, UnknownCount + 1);

    /// <summary>The sum over every line in the sequence - an empty sequence yields <see cref="Empty"/>.</summary>
    public static ProfitSum Of(IEnumerable<ProfitLine> lines) => lines.Aggregate(Empty, (sum, line) => sum.Add(line));
}
