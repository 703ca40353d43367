/*
 * Immutable inputs for a profit report: period, date basis, VAT, time zone.
 */
using RalraRa.Core.Pricing;

namespace RalraRa.Core.Profit;

public sealed record ProfitReportOptions(
    ReportPeriod Period,
    ProfitDateBasis Basis,
    VatTerms CurrentVat,
    TimeZoneInfo TimeZone);
