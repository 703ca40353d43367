/*
 * Drives a profit report screen. The constructor sets default filters: the first period kind and
 * basis, the current year and month, and a range from the first of this month to today. After
 * that, every filter change starts a load. LoadAsync asks the profit service for a result for the
 * chosen period and date basis, and Fill turns the result into display rows with culture-formatted
 * amounts, percentages and localized labels. Period derives the reporting span from the filters.
 * ExportExcel recalculates that span, reads the company name from the database and writes a
 * workbook to a file the user picks.
 */
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels;
using RalraRa.Core.Catalog;
using RalraRa.Core.Payments;
using RalraRa.Core.Pricing;
using RalraRa.Core.Profit;
using RalraRa.Reports.Payments;

namespace RalraRa.App.ViewModels.Orders;

public sealed partial class ProfitReportViewModel : ObservableObject
{
    private readonly OrderServices _services;
    private readonly OrdersViewModel _owner;
    /// <summary>
    /// Set only as the constructor's last step, so the filter assignments made there do not each
    /// start a load through QueueLoad.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Raised when a load is asked for while one is running; LoadAsync keeps looping while it is
    /// set.
    /// </summary>
    private bool _reloadRequested;
    /// <summary>
    /// Guards LoadAsync against running twice at once; it is reset in a finally block, so a failed
    /// calculation does not block later loads.
    /// </summary>
    private bool _isLoading;

    public ProfitReportViewModel(OrderServices services, OrdersViewModel owner)
    {
        _services = services;
        _owner = owner;
        var today = DateTime.Today;
        PeriodKinds = Loc.EnumOptions<ProfitPeriodKind>();
        Bases = Loc.EnumOptions<ProfitDateBasis>();
        // Eleven years, newest first: for current year Y, the list runs Y+1, Y, down to Y-9,
        // because Range(Y-9, 11) yields Y-9 through Y+1.
        Years = Enumerable.Range(today.Year - 9, 11).Reverse().ToList();
        Months = Enumerable.Range(1, 12).Select(MonthOption).ToList();
        SelectedPeriodKind = PeriodKinds[0];
        SelectedBasis = Bases[0];
        SelectedYear = today.Year;
        // Months starts at month 1, so the current month sits at index Month - 1; for month 3 that
        // is index 2.
        SelectedMonth = Months[today.Month - 1];
        From = new DateTime(today.Year, today.Month, 1);
        To = today;
        _initialized = true;
    }

    private Loc Loc => _services.Loc;

    public IReadOnlyList<Option<ProfitPeriodKind>> PeriodKinds { get; }

    public IReadOnlyList<Option<ProfitDateBasis>> Bases { get; }

    public IReadOnlyList<int> Years { get; }

    public IReadOnlyList<Option<int>> Months { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsMonthKind), nameof(IsRangeKind), nameof(IsYearOrMonthKind))]
    public partial Option<ProfitPeriodKind> SelectedPeriodKind { get; set; }

    [ObservableProperty]
    public partial Option<ProfitDateBasis> SelectedBasis { get; set; }

    [ObservableProperty]
    public partial int SelectedYear { get; set; }

    [ObservableProperty]
    public partial Option<int> SelectedMonth { get; set; }

    [ObservableProperty]
    public partial DateTime? From { get; set; }

    [ObservableProperty]
    public partial DateTime? To { get; set; }

    /// <summary>
    /// These flags are derived from SelectedPeriodKind, which lists them in
    /// NotifyPropertyChangedFor so the view updates when the kind changes.
    /// </summary>
    public bool IsMonthKind => SelectedPeriodKind.Value == ProfitPeriodKind.Month;

    public bool IsRangeKind => SelectedPeriodKind.Value == ProfitPeriodKind.Range;

    public bool IsYearOrMonthKind => !IsRangeKind;

    public ObservableCollection<ProfitOrderItem> Orders { get; } = [];

    public ObservableCollection<ProfitSumItem> Totals { get; } = [];

    public ObservableCollection<ProfitSumItem> Customers { get; } = [];

    public ObservableCollection<ProfitSumItem> Systems { get; } = [];

    public ObservableCollection<ProfitSumItem> MonthRows { get; } = [];

    public ObservableCollection<ProfitOrderItem> Cancelled { get; } = [];

    public ObservableCollection<ProfitSumItem> CancelledTotals { get; } = [];

    public ObservableCollection<PaymentTotalItem> PaymentTotals { get; } = [];

    public ObservableCollection<ProfitDebtItem> Debts { get; } = [];

    public ObservableCollection<ProfitSumItem> DebtTotals { get; } = [];

    [ObservableProperty]
    public partial string SummaryText { get; private set; } = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUndated))]
    public partial string UndatedText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string PaymentsSummaryText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string DebtTitleText { get; private set; } = string.Empty;

    /// <summary>
    /// Refreshed through the NotifyPropertyChangedFor on UndatedText.
    /// </summary>
    public bool HasUndated => UndatedText.Length > 0;

    /// <summary>The raw result of the last calculation.</summary>
    public ProfitReportResult? Result { get; private set; }

    /// <summary>
    /// Every filter setter funnels into QueueLoad, so any change recalculates the report.
    /// </summary>
    partial void OnSelectedPeriodKindChanged(Option<ProfitPeriodKind> value) => QueueLoad();

    partial void OnSelectedBasisChanged(Option<ProfitDateBasis> value) => QueueLoad();

    partial void OnSelectedYearChanged(int value) => QueueLoad();

    partial void OnSelectedMonthChanged(Option<int> value) => QueueLoad();

    partial void OnFromChanged(DateTime? value) => QueueLoad();

    partial void OnToChanged(DateTime? value) => QueueLoad();

    private void QueueLoad()
    {
        // The task is discarded; LoadAsync itself merges calls that overlap.
        if (_initialized)
            _ = LoadAsync();
    }

    /// <summary>
    /// Overlapping loads (the filters fire on every change) are coalesced rather than rejected: the newest is always
    /// calculated, and only its numbers are shown - an older calculation can never overwrite them.
    /// </summary>
    public async Task LoadAsync()
    {
        // A second caller only flags the request; the running loop sees the flag after its await
        // and calculates again with the filters current at that time.
        if (_isLoading)
        {
            _reloadRequested = true;
            return;
        }

        _isLoading = true;

        try
        {
            do
            {
                // The flag is reset before the filters are read, so a change that arrives during
                // this pass's calculation forces one more pass.
                _reloadRequested = false;
                Clear();

                var period = Period;
                if (period is null)
                {
                    Result = null;
                    SummaryText = Loc[Keys.Items.ProfitReportPick];
                    // In a do-while, continue jumps to the loop condition, so a reload requested
                    // meanwhile still runs.
                    continue;
                }

                // Clear has already run, so the lists stay empty while this await is pending; if a
                // reload was requested meanwhile, the next pass clears these rows again.
                var result = await _services.Profit.CalculateAsync(period, SelectedBasis.Value);
                Result = result;
                Fill(result);
            }
            while (_reloadRequested);
        }
        finally
        {
            _isLoading = false;
        }
    }

    private void Clear()
    {
        Orders.Clear();
        Totals.Clear();
        Customers.Clear();
        Systems.Clear();
        MonthRows.Clear();
        Cancelled.Clear();
        CancelledTotals.Clear();
        PaymentTotals.Clear();
        Debts.Clear();
        DebtTotals.Clear();
        // SummaryText and DebtTitleText are not reset here; SummaryText is overwritten on every
        // pass, and DebtTitleText only when a result is filled.
        UndatedText = string.Empty;
        PaymentsSummaryText = string.Empty;
    }

    private void Fill(ProfitReportResult result)
    {
        foreach (var order in result.Orders)
            Orders.Add(Map(order));

        foreach (var total in result.Totals)
            Totals.Add(Total(Loc.Format(Keys.Items.ProfitTotal, total.Currency), total.Currency, total.Sum));

        foreach (var customer in result.Customers)
            Customers.Add(Total(customer.CustomerName, customer.Currency, customer.Sum));

        foreach (var system in result.Systems)
            Systems.Add(Total(SystemLabel(system.System), system.Currency, system.Sum));

        foreach (var month in result.Months)
        {
            // Month rows reuse the Total record and add a Payments column through a
            // with-expression, holding that month's net payments.
            MonthRows.Add(Total(MonthLabel(month.Month), month.Currency, month.Sum) with { Payments = OrderFormat.Amount(Loc, month.PaymentsNet) });
        }

        foreach (var order in result.Cancelled)
            Cancelled.Add(Map(order));

        foreach (var total in result.CancelledTotals)
            CancelledTotals.Add(Total(Loc.Format(Keys.Items.ProfitTotal, total.Currency), total.Currency, total.Sum));

        foreach (var total in result.PaymentTotals)
        {
            // A null Method marks the all-methods line for a currency; that same test is passed as
            // the item's final flag.
            var title = total.Method is null
                ? Loc.Format(Keys.Items.PayTotalAll, total.Currency, total.Count)
                : $"{total.Currency} · {Loc.EnumText(total.Method.Value)} · {total.Count}";
            PaymentTotals.Add(new PaymentTotalItem(
                title,
                OrderFormat.Money(Loc, total.Received, total.Currency),
                OrderFormat.Money(Loc, total.Refunded, total.Currency),
                OrderFormat.Money(Loc, total.Net, total.Currency),
                total.Method is null));
        }

        foreach (var debt in result.Debts)
        {
            Debts.Add(new ProfitDebtItem(
                debt,
                Loc.EnumText(debt.Status),
                OrderFormat.Amount(Loc, debt.Due),
                OrderFormat.Amount(Loc, debt.Paid),
                OrderFormat.Amount(Loc, debt.Remaining)));
        }

        foreach (var total in result.DebtTotals)
        {
            // Debt totals reuse ProfitSumItem with only the title, currency, order count and
            // remaining amount set; the other text columns are empty and the negative flag is
            // false.
            DebtTotals.Add(new ProfitSumItem(
                Loc.Format(Keys.Items.ProfitTotal, total.Currency), total.Currency, total.Orders,
                string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                false, OrderFormat.Money(Loc, total.Remaining, total.Currency)));
        }

        var periodText = PeriodText(result.Period);
        // Shows the "none" text when there are no orders; otherwise it shows the order count and
        // cancelled count for the period.
        SummaryText = result.Orders.Count == 0
            ? Loc.Format(Keys.Items.ProfitReportNone, periodText)
            : Loc.Format(Keys.Items.ProfitReportSummary, periodText, result.Orders.Count, result.Cancelled.Count);

        // The text key depends on the basis: the Completed basis uses the delivery variant. The
        // undated order entries are joined with commas.
        UndatedText = result.UndatedOrders.Count == 0
            ? string.Empty
            : Loc.Format(result.Basis == ProfitDateBasis.Completed ? Keys.Items.ProfitUndatedDelivery : Keys.Items.ProfitUndated, result.UndatedOrders.Count, string.Join(", ", result.UndatedOrders));

        PaymentsSummaryText = result.Payments.Count == 0
            ? Loc[Keys.Items.PaymentsNone]
            : Loc.Format(Keys.Items.PaymentsSummary, result.Payments.Count, result.Payments.Count(r => r.Payment.IsVoided));

        // Debts are titled with the period's end date, formatted in the current culture.
        DebtTitleText = Loc.Format(Keys.Items.ProfitDebtsTitle, result.Period.To.ToString(DateTimeFormats.Date, Loc.Culture));
    }

    /// <summary>
    /// Extras columns stay blank when the order has no extras. Null cost, profit or percentage
    /// values become the unknown marker through DecimalText and PercentText.
    /// </summary>
    private ProfitOrderItem Map(ProfitReportRow row) => new(
        row,
        row.Date.ToString(DateTimeFormats.Date, Loc.Culture),
        Loc.EnumText(row.Status),
        OrderFormat.Amount(Loc, row.Items.Sale),
        DecimalText(row.Items.Cost),
        row.ExtraCount == 0 ? string.Empty : OrderFormat.Amount(Loc, row.Extras.Sale),
        row.ExtraCount == 0 ? string.Empty : DecimalText(row.Extras.Cost),
        OrderFormat.Amount(Loc, row.Total.Sale),
        DecimalText(row.Total.Cost),
        DecimalText(row.Total.Profit),
        PercentText(row.Total.MarginPercent),
        PercentText(row.Total.MarkupOnCostPercent));

    /// <summary>
    /// A sum with no orders yields a row with the title and currency only. Otherwise cost shows the
    /// unknown marker when no known costs exist, and the unknown text reports how many orders lack
    /// costs and their sale total. The negative flag is true only when Profit has a value below
    /// zero, because the pattern is false for null.
    /// </summary>
    private ProfitSumItem Total(string title, Currency currency, ProfitSum sum)
    {
        if (sum.Count == 0)
            return new ProfitSumItem(title, currency, 0, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, Keys.Items.ProfitReportNothing);

        return new ProfitSumItem(title, currency, sum.Count,
            OrderFormat.Amount(Loc, sum.Sale),
            sum.HasKnown ? OrderFormat.Amount(Loc, sum.Cost) : Keys.Items.ProfitUnknown,
            DecimalText(sum.Profit),
            PercentText(sum.MarginPercent),
            PercentText(sum.MarkupOnCostPercent),
            sum.HasUnknown ? Loc.Format(Keys.Items.ProfitUnknownOne, sum.UnknownCount, OrderFormat.Money(Loc, sum.UnknownSale, currency)) : string.Empty,
            sum.Profit is < 0,
            Keys.Items.ProfitReportNothing);
    }

    /// <summary>
    /// A null value means the figure could not be worked out and is shown as the unknown marker.
    /// </summary>
    private string DecimalText(decimal? value) => value is { } amount ? OrderFormat.Amount(Loc, amount) : Keys.Items.ProfitUnknown;

    /// <summary>
    /// Formats the value with the two-decimal pattern in the current culture and appends the
    /// percent text; null becomes the unknown marker.
    /// </summary>
    private string PercentText(decimal? value) => value is { } amount
        ? amount.ToString(DateTimeFormats.Decimal2, Loc.Culture) + DateTimeFormats.Percent
        : Keys.Items.ProfitUnknown;

    private Option<int> MonthOption(int month) => new(month, MonthName(month));

    /// <summary>
    /// The System kind shows its raw code; OrderLines shows the localized assembly label; any other
    /// kind falls back to the configuration label.
    /// </summary>
    private string SystemLabel(ProfitSystemKey key) => key.Kind switch
    {
        ProfitSystemKind.System => key.Code,
        ProfitSystemKind.OrderLines => Loc[Keys.Items.ProfitAssembly],
        _ => Loc[Keys.Items.ProfitConfiguration],
    };

    private string MonthName(int month) => ProfitReportWorkbook.MonthName(month, Loc.Culture);

    /// <summary>
    /// Produces the month name in the current culture followed by the year, as used for MonthRows.
    /// </summary>
    private string MonthLabel(DateOnly month) => $"{MonthName(month.Month)} {month.Year}";

    /// <summary>
    /// Renders the period as "from – to" with both dates in the culture's date format.
    /// </summary>
    private string PeriodText(ReportPeriod period) => $"{period.From.ToString(DateTimeFormats.Date, Loc.Culture)} – {period.To.ToString(DateTimeFormats.Date, Loc.Culture)}";

    /// <summary>The period currently selected, or <c>null</c> while the custom range is still incomplete.</summary>
    public ReportPeriod? Period => SelectedPeriodKind.Value switch
    {
        ProfitPeriodKind.Month => ReportPeriod.Month(SelectedYear, SelectedMonth.Value),
        ProfitPeriodKind.Year => ReportPeriod.Year(SelectedYear),
        _ => From is { } from && To is { } to && from <= to
            ? new ReportPeriod(DateOnly.FromDateTime(from), DateOnly.FromDateTime(to))
            : null,
    };

    /// <summary>
    /// Closing is left to the owning orders view model.
    /// </summary>
    [RelayCommand]
    private Task Back() => _owner.CloseReportAsync();

    /// <summary>
    /// Recalculates with the current filters and follows the same merging rules as a filter change.
    /// </summary>
    [RelayCommand]
    private Task Refresh() => LoadAsync();

    [RelayCommand]
    private async Task ExportExcel()
    {
        // Returns silently when the custom range is incomplete or reversed, or when the gate does
        // not allow exporting.
        if (Period is not { } period || !_services.Gate.EnsureCanExport())
            return;

        // The suggested file name uses the FileDate pattern for both bounds, with no culture
        // passed.
        var suggestedName = Loc.Format(Keys.Items.ProfitReportFileName, period.From.ToString(DateTimeFormats.FileDate), period.To.ToString(DateTimeFormats.FileDate));
        var path = _services.Dialogs.PickSaveFile(Loc[Keys.Items.DialogExcelReportTitle], suggestedName);
        if (path is null)
            return;

        try
        {
            // Calculates afresh for the current period and basis instead of reading Result.
            var result = await _services.Profit.CalculateAsync(period, SelectedBasis.Value);

            string company;
            // Uses a short-lived context with a no-tracking read of the first company settings
            // row; a missing row or name gives an empty company string.
            await using (var context = await _services.Db.CreateDbContextAsync())
                company = (await context.CompanySettings.AsNoTracking().FirstOrDefaultAsync())?.Name ?? string.Empty;

            // File.Create overwrites any existing file at the chosen path; the stream is disposed
            // when the method leaves this block.
            await using var stream = File.Create(path);
            // The last argument tells the workbook writer whether the current licence is a trial.
            ProfitReportWorkbook.Write(stream, result, company, Loc.Culture, _services.Licence.Current.IsTrial());
            _services.Dialogs.ShowInfo(Loc.Format(Keys.Items.ProfitExcelExported, path));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only IO and access errors are reported to the user; any other exception propagates
            // out of the command.
            _services.Dialogs.ShowError(Loc.Format(Keys.Items.ProfitExcelFailed, ex.Message));
        }
    }
}
