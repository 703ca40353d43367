using RalraRa.Core.Orders;
using RalraRa.Core.Pricing;

namespace RalraRa.Core.Profit;

/// <summary>
/// One order's contribution to a profit report - numbers only, because the report runs on a sheet
/// shape everywhere and reconstructing an evaluation per order would make this a per-order engine
/// run. The customer snapshot, the currency the order is written in and its system breakdown ride
/// along so a grouping never has to look the order up again. Items and extras stay separate -
/// cashflow, «Продажа без доп. расходов» and every profit-by-* table report them apart - and the
/// total travels beside them.
/// </summary>
/// <remarks>
/// <paramref name="Systems"/> is the order's sale split by profile family. The parts carry the order
/// line itself, never a cost value, so the per-unknown-material rule still travels with every figure
/// a system part reports.
/// </remarks>
public sealed record ProfitReportRow(
    int OrderId,
    string Number,
    int CustomerId,
    string CustomerName,
    DateOnly Date,
    Currency Currency,
    OrderStatus Status,
    ProfitLine Items,
    ProfitLine Extras,
    ProfitLine Total,
    int ExtraCount,
    IReadOnlyList<ProfitSystemPart> Systems);
