/*
 * Builds a payment report for a date range, held as two bindable tables (one row per payment, and
 * totals per currency and method) plus a summary line. Changing From or To, or running Refresh,
 * calls LoadAsync; it fetches the period's rows from orderServices.Payments, formats them through
 * Loc and rebuilds both collections. A loading flag and a pending-reload flag keep a single load
 * running at a time. Export reads the same range again and writes a workbook to a file the user
 * picks.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using RalraRa.App.Localization;
using RalraRa.Core.Payments;
using RalraRa.Data;
using RalraRa.Reports.Payments;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>
/// Payment log for a date range: who paid, how much and by which method, plus
/// totals per currency and method.
/// </summary>
public sealed partial class PaymentReportViewModel : ObservableObject
{
    private readonly OrderServices orderServices;
    private readonly OrdersViewModel ordersViewModel;
    // guards against overlapping loads
    private bool loading;
    // set when the range changes during a load, so the report is run again once it ends
    private bool reloadPending;
    /// <summary>
    /// Holds the rows from the most recent load; a new load replaces the whole list.
    /// </summary>
    private IReadOnlyList<PaymentReportRow> rows = [];
    private readonly ObservableCollection<PaymentReportItem> items = [];
    private readonly ObservableCollection<PaymentTotalItem> totals = [];

    public PaymentReportViewModel(OrderServices services, OrdersViewModel owner)
    {
        // Assigning the services before From and To matters, because each of those setters starts
        // LoadAsync, which reads orderServices.
        orderServices = services;
        ordersViewModel = owner;
        DateTime today = DateTime.Today;
        // While From is set, To is still null, so that load returns at once; setting To on the
        // next line starts the first real load.
        From = new DateTime(today.Year, today.Month, 1);
        To = today;
    }

    private Loc Loc => orderServices.Loc;

    [ObservableProperty]
    private DateTime? from;

    [ObservableProperty]
    private DateTime? to;

    /// <summary>The payment rows, one per payment.</summary>
    public ObservableCollection<PaymentReportItem> Items => items;

    /// <summary>Receipts, refunds and net per currency and method (plus a total).</summary>
    public ObservableCollection<PaymentTotalItem> Totals => totals;

    [ObservableProperty]
    public partial string SummaryText { get; private set; } = string.Empty;

    /// <summary>
    /// HasItems is computed and raises no change on its own, so LoadAsync raises it after
    /// rebuilding Items.
    /// </summary>
    public bool HasItems => Items.Count > 0;

    /// <summary>Runs the report for the current range and rebuilds both tables.</summary>
    public async Task LoadAsync()
    {
        DateTime from;
        DateTime to;
        // A call made during a running load only flags a reload. Several range changes in that
        // window collapse into one rerun that uses the latest From and To.
        if (loading)
        {
            reloadPending = true;
            return;
        }

        if (From is { } fromValue && To is { } toValue)
        {
            from = fromValue;
            to = toValue;
        }
        else
        {
            // With either date empty, the method returns before loading is set, so no reload is
            // queued and the tables keep their old contents.
            return;
        }

        // Set before the first await so range changes arriving mid-load are queued for one reload
        // afterwards rather than running a second load that would interleave Add calls into the
        // same collections.
        loading = true;
        try
        {
            Items.Clear();
            Totals.Clear();
            // A reversed range leaves both tables empty and shows a message instead of querying.
            if (from > to)
            {
                SummaryText = Loc[Keys.OrdReportFromAfterTo];
                OnPropertyChanged(nameof(HasItems));
                return;
            }

            rows = await orderServices.Payments.ListPeriodAsync(
                DateOnly.FromDateTime(from), DateOnly.FromDateTime(to));

            foreach (PaymentReportRow row in rows)
            {
                // For each payment, the order-amount column is filled only when a Rate is present,
                // and the voided column holds the void date and reason.
                OrderPayment payment = row.Payment;
                Items.Add(new PaymentReportItem(
                    row,
                    payment.Date.ToString(DateTimeFormats.Date, Loc.Culture),
                    row.CustomerName,
                    Loc.EnumText(payment.Method),
                    OrderFormat.Money(Loc, payment.Amount, payment.Currency),
                    payment.Rate is null
                        ? string.Empty
                        : OrderFormat.Money(Loc, payment.OrderAmount, row.OrderCurrency),
                    payment.IsVoided
                        ? Loc.Format(
                            Keys.OrdReportVoided,
                            payment.VoidedOn?.ToString(DateTimeFormats.Date, Loc.Culture) ?? string.Empty,
                            payment.VoidReason ?? string.Empty)
                        : string.Empty));
            }

            // One row per currency (and method) so amounts in different
            // currencies are never added together.
            foreach (PaymentTotal total in PaymentReport.Totals(rows.Select(row => row.Payment)))
            {
                // Rows with a Method read like "EUR · Cash (3)". A null Method marks the
                // currency's overall row, and the last PaymentTotalItem argument flags it.
                string label = total.Method is { } method
                    ? $"{total.Currency} · {Loc.EnumText(method)} ({total.Count})"
                    : Loc.Format(Keys.OrdPaymentTotal, total.Currency, total.Count);
                Totals.Add(new PaymentTotalItem(
                    label,
                    OrderFormat.Money(Loc, total.Received, total.Currency),
                    OrderFormat.Money(Loc, total.Refunded, total.Currency),
                    OrderFormat.Money(Loc, total.Net, total.Currency),
                    total.Method is null));
            }

            // Voided payments stay in the list and are counted separately for the summary.
            int voided = rows.Count(static r => r.Payment.IsVoided);
            SummaryText = rows.Count == 0
                ? Loc[Keys.OrdReportEmpty]
                : Loc.Format(Keys.OrdReportSummary, rows.Count, voided);
            OnPropertyChanged(nameof(HasItems));
        }
        finally
        {
            loading = false;
            if (reloadPending)
            {
                reloadPending = false;
                // The rerun is not awaited. It starts after loading is cleared, so it is not
                // itself queued.
                _ = LoadAsync();
            }
        }
    }

    [RelayCommand]
    private Task Back() => ordersViewModel.CloseReportAsync();

    [RelayCommand]
    private Task Refresh() => LoadAsync();

    /// <summary>Saves the current range as an .xlsx workbook.</summary>
    [RelayCommand]
    private async Task ExportExcel()
    {
        DateTime from;
        DateTime to;
        // Export checks the current range itself instead of reusing the rows field, so the file
        // matches the dates shown when the command runs.
        if (From is { } fromValue && To is { } toValue)
        {
            from = fromValue;
            to = toValue;
        }
        else
        {
            return;
        }

        // The reversed-range and export-gate checks come before the save dialog, so no file is
        // picked for an export that cannot run.
        if (from > to || !orderServices.Gate.EnsureCanExport())
        {
            return;
        }

        DateOnly start = DateOnly.FromDateTime(from);
        DateOnly end = DateOnly.FromDateTime(to);
        string? path = orderServices.Dialogs.PickSaveFile(
            Loc[Keys.OrdReportDlgTitle],
            Loc.Format(Keys.OrdReportFileName, start.ToString(DateTimeFormats.Iso), end.ToString(DateTimeFormats.Iso)) +
            Keys.OrdReportFileExt,
            null);
        // A null path ends the export without writing anything.
        if (path is null)
        {
            return;
        }

        try
        {
            IReadOnlyList<PaymentReportRow> periodRows = await orderServices.Payments.ListPeriodAsync(start, end);

            string companyName;
            await using (RalraRaDbContext db = await orderServices.Db.CreateDbContextAsync())
            {
                // The company name comes from the first CompanySettings row and is empty when
                // there is none.
                companyName = (await db.CompanySettings.AsNoTracking().FirstOrDefaultAsync())?.Name
                    ?? string.Empty;
            }

            // File.Create overwrites an existing file at the chosen path.
            await using (FileStream stream = File.Create(path))
            {
                PaymentReportWorkbook.Write(
                    stream, periodRows, start, end, companyName, Loc.Culture,
                    orderServices.Licence.Current.IsTrial());
            }

            orderServices.Dialogs.ShowInfo(Loc.Format(Keys.OrdReportSaved, path));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            orderServices.Dialogs.ShowError(Loc.Format(Keys.CustErrSaveFile, e.Message));
        }
    }

    /// <summary>
    /// Range changes reload the report.
    /// </summary>
    partial void OnFromChanged(DateTime? value) => _ = LoadAsync();

    /// <summary>
    /// Like a From change, each To change starts a load without awaiting it.
    /// </summary>
    partial void OnToChanged(DateTime? value) => _ = LoadAsync();

}
