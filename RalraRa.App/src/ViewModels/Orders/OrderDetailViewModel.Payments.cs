/*
 * Keeps the payments panel and balance lines of the order detail screen, parses the advance
 * percentage and runs the payment commands. UpdatePayments rebuilds the rows from the payments
 * field, restores the selection by id, recomputes balance, advance and notice texts from a fresh
 * PaymentBalance, then raises the derived properties it affects. ChangeAdvancePercent writes the
 * typed value into the order and keeps a message that AdvancePercentError formats. The payment
 * commands pass the edit gate before handing their work to Mutate.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Catalog;
using RalraRa.Core.Pricing;
using RalraRa.Core.Common;
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Data;
namespace RalraRa.App.ViewModels.Orders;

public sealed partial class OrderDetailViewModel
{
    public ObservableCollection<PaymentRow> Payments { get; } = [];

    /// <summary>The row the buttons act on.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(EditPaymentCommand), nameof(DeletePaymentCommand),
        nameof(VoidPaymentCommand),
        nameof(PrintReceiptCommand))]
    public partial PaymentRow? SelectedPayment { get; set; }

    public bool HasPayments => Payments.Count > 0;

    /// <summary>The advance percentage as typed.</summary>
    [ObservableProperty]
    public partial string? AdvancePercentText { get; set; }

    /// <summary>
    /// Formats the advancePercent field, not the order's own value.
    /// </summary>
    public string? AdvanceHint => Loc.Format(Keys.PaymentAdvanceDefaultHint, DecimalParser.Format(advancePercent));

    [ObservableProperty]
    public partial PaymentState PaymentState { get; private set; }

    [ObservableProperty]
    public partial string? PaymentStateText { get; private set; }

    [ObservableProperty]
    public partial string? BalanceText { get; private set; }

    [ObservableProperty]
    public partial string? AdvanceText { get; private set; }

    /// <summary>Whether the order's totals may still change with its payments recorded — shown as a notice.</summary>
    [ObservableProperty]
    public partial bool ShowOpenOrderNotice { get; private set; }

    /// <summary>
    /// Adds fixed heights for the extras and payments panels, e.g. both present gives 990 + 160 +
    /// 150 = 1300.
    /// </summary>
    public double PageMinHeight => 990 + (HasExtras ? 160 : 0) + (HasPayments ? 150 : 0);

    /// <summary>
    /// Recomputed on every call from the order and the current payments.
    /// </summary>
    private PaymentBalance Balance() => PaymentBalance.Of(Order, payments);
    /// <summary>
    /// Asks the order for its percentage with the advancePercent field as the fallback argument.
    /// </summary>
    private decimal Percent() => Order.AdvancePercentOr(advancePercent);

    /// <summary>Parses the advance entry into the order, the rule's default when nothing is typed.</summary>
    private void ChangeAdvancePercent()
    {
        // Any earlier error is cleared before each parse.
        _advancePercentError = null;
        // A blank entry clears the order's value.
        if (string.IsNullOrWhiteSpace(AdvancePercentText))
            Order.AdvancePercent = null;
        else if (DecimalParser.TryParse(AdvancePercentText, out var percent)
                 && PaymentRules.ValidateAdvancePercent(percent, string.Empty).Count == 0)
            Order.AdvancePercent = percent;
        else
            _advancePercentError = Loc.Format(Keys.ValidationBetween, 0, DecimalParser.Format(100));
    }

    /// <summary>
    /// A value that fails to parse or validate leaves Order.AdvancePercent unchanged, so this
    /// message names the value still in use: that percentage with its suffix, or the default hint.
    /// </summary>
    private string? AdvancePercentError()
        => _advancePercentError is null
            ? null
            : Loc.Format(Keys.ValidationField, Loc[Keys.ViewOrderAdvancePercentLabel], _advancePercentError,
                Order.AdvancePercent is { } percent ? DecimalParser.Format(percent) + PercentSuffix : AdvanceHint);

    /// <summary>Rebuilds the payments panel and the balance lines.</summary>
    private void UpdatePayments()
    {
        // Kept so the selection survives the rebuild; it becomes null if that payment is gone.
        var previous = SelectedPayment?.Payment.Id;
        Payments.Clear();
        // The order-currency amount is shown only for payments that carry a rate.
        foreach (var payment in payments)
            Payments.Add(new PaymentRow(
                payment,
                payment.ReceiptNumber(Order.Number),
                payment.Date.ToString(DateTimeFormats.Date, Loc.Culture),
                OrderFormat.Money(Loc, payment.Amount, payment.Currency),
                payment.Rate is null ? string.Empty : OrderFormat.Money(Loc, payment.OrderAmount, Order.Currency),
                Loc.EnumText(payment.Method),
                PaymentNote(payment)));

        SelectedPayment = Payments.FirstOrDefault(row => row.Payment.Id == previous);

        // One balance feeds every text below so they agree.
        var balance = Balance();
        PaymentState = balance.State;
        PaymentStateText = Loc.EnumText(balance.State);
        BalanceText = Loc.Format(Keys.OrderBalance, OrderFormat.Money(Loc, balance.Due, Order.Currency),
            OrderFormat.Money(Loc, balance.Paid, Order.Currency), OrderFormat.Money(Loc, balance.Remaining, Order.Currency));
        // No advance line appears when the percentage is zero or the order is completed.
        AdvanceText = Percent() == 0 || Order.Status == OrderStatus.Completed ? string.Empty
            : Loc.Format(Keys.OrderAdvance, OrderFormat.Money(Loc, balance.ExpectedAdvance(Percent()), Order.Currency),
                DecimalParser.Format(Percent()), OrderFormat.Money(Loc, balance.AdvancePaid, Order.Currency));
        ShowOpenOrderNotice = HasPayments && PaymentRules.TotalMayChange(Order.Status);
        // These derived properties have no backing field, so their change is raised by hand once
        // the rows change.
        OnPropertyChanged(nameof(PageMinHeight));
        OnPropertyChanged(nameof(HasPayments));
        OnPropertyChanged(nameof(AdvanceHint));
    }

    /// <summary>The payment's one-line note: void notice, print date, or empty.</summary>
    private string PaymentNote(OrderPayment payment)
    {
        // A void notice takes precedence over a print notice.
        if (payment.IsVoided)
            return Loc.Format(Keys.PaymentVoidedNotice, payment.VoidedOn?.ToString(DateTimeFormats.Date, Loc.Culture) ?? string.Empty,
                payment.VoidReason ?? string.Empty);
        if (!payment.IsPrinted)
            return string.Empty;
        // PrintedAtUtc is dereferenced whenever IsPrinted is true and shown in local time.
        return Loc.Format(Keys.PaymentPrintedNotice,
            payment.PrintedAtUtc!.Value.ToLocalTime().ToString(DateTimeFormats.Date, Loc.Culture));
    }

    /// <summary>The notice with the amount paid so far, or null before anything is paid.</summary>
    private string? PaymentNotice()
    {
        // The negated comparison returns null for zero or a negative paid amount.
        if (!(Balance().Paid > 0))
            return null;
        return Loc.Format(Keys.PaymentOverWarning, OrderFormat.Money(Loc, Balance().Paid, Order.Currency));
    }

    // ─── Payments ─────────────────────────────────────────────────────────────

    [RelayCommand]
    private Task AddAdvanceAsync()
        => services.Gate.EnsureCanEdit() ? Mutate(AddAdvancePaymentAsync) : Task.CompletedTask;

    /// <summary>
    /// Each payment command rechecks the selection before the edit gate and does nothing when it is
    /// empty or the gate refuses.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasSelectedPayment))]
    private Task EditPaymentAsync()
    { var payment = SelectedPayment?.Payment; return payment is not null && services.Gate.EnsureCanEdit() ? Mutate(() => EditPayAsync(SelectedPayment!)) : Task.CompletedTask; }

    /// <summary>
    /// The selected row is captured first, so the mutation acts on that row.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasSelectedPayment))]
    private Task VoidPaymentAsync()
        => SelectedPayment is { } selected && services.Gate.EnsureCanEdit()
            ? Mutate(() => VoidPayAsync(selected))
            : Task.CompletedTask;

    [RelayCommand(CanExecute = nameof(HasSelectedPayment))]
    private Task DeletePaymentAsync()
        => SelectedPayment is { } selected && services.Gate.EnsureCanEdit()
            ? Mutate(() => DeletePayAsync(selected))
            : Task.CompletedTask;

    /// <summary>
    /// Drives edit, void, delete and receipt printing; SelectedPayment's change re-evaluates those
    /// commands.
    /// </summary>
    private bool HasSelectedPayment() => SelectedPayment is not null;
}
