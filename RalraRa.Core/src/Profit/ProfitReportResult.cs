/*
 * Immutable profit report output, echoing the period and date basis it was built for.
 */
using RalraRa.Core.Payments;

namespace RalraRa.Core.Profit;

/// <summary>
/// Cancelled rows and totals get lists of their own; undated orders are plain strings, alongside
/// monthly, payment and debt data.
/// </summary>
public sealed record ProfitReportResult(
    ReportPeriod Period,
    ProfitDateBasis Basis,
    IReadOnlyList<ProfitReportRow> Orders,
    IReadOnlyList<ProfitCurrencyTotal> Totals,
    IReadOnlyList<ProfitCustomerTotal> Customers,
    IReadOnlyList<ProfitSystemTotal> Systems,
    IReadOnlyList<ProfitReportRow> Cancelled,
    IReadOnlyList<ProfitCurrencyTotal> CancelledTotals,
    IReadOnlyList<string> UndatedOrders,
    IReadOnlyList<ProfitMonth> Months,
    IReadOnlyList<PaymentReportRow> Payments,
    IReadOnlyList<PaymentTotal> PaymentTotals,
    IReadOnlyList<ProfitDebtRow> Debts,
    IReadOnlyList<ProfitDebtTotal> DebtTotals);
