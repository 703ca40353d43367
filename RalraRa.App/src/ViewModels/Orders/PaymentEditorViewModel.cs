using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Common;
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Core.Pricing;

using JgGelol = jg;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>
/// Receiving money, and fixing one already received.
///
/// A rate is asked only when the currency is another one: paying in the order's own currency needs none.
/// </summary>
public sealed partial class PaymentEditorViewModel : EditorViewModel
{
    /// <summary>Above what anyone would type by accident.</summary>
    public const decimal MaxAmount = 10_000_000m;

    private readonly Currency orderCurrency;
    private readonly CurrencyConverter converter;
    private readonly OrderPayment? existing;

    private readonly IReadOnlyList<Option<Currency>> currencies;
    private readonly IReadOnlyList<Option<PaymentMethod>> methods;

    private string conversionText = string.Empty;

    /// <param name="existing">The payment being fixed, or <c>null</c> to enter a new one.</param>
    /// <param name="initialAmount">The amount a new payment proposes, or <c>null</c> for none.</param>
    /// <param name="suggestAdvance">Whether a new payment starts marked as the advance.</param>
    public PaymentEditorViewModel(Loc loc, Order order, OrderPayment? existing, CurrencyConverter converter,
        decimal? initialAmount = null, bool suggestAdvance = false)
        : base(loc, existing is null)
    {
        ArgumentNullException.ThrowIfNull(loc);
        ArgumentNullException.ThrowIfNull(order);
        ArgumentNullException.ThrowIfNull(converter);

        this.orderCurrency = order.Currency;
        this.converter = converter;
        this.existing = existing;

        currencies = loc.EnumOptions<Currency>();
        methods = loc.EnumOptions<PaymentMethod>();

        // The payment's own currency wins when fixing, so the list must offer it; First throws if
        // no option carries that value.
        SelectedCurrency = currencies.First(c => c.Value == (existing?.Currency ?? order.Currency));

        if (existing is not null)
        {
            Date = existing.Date.ToDateTime(TimeOnly.MinValue);
            Amount = DecimalParser.Format(existing.Amount);
            Rate = existing.Rate is { } rate ? DecimalParser.Format(rate) : string.Empty;
            SelectedMethod = methods.First(m => m.Value == existing.Method);
            IsAdvance = existing.IsAdvance;
            Note = existing.Note ?? string.Empty;
        }
        else
        {
            Date = DateTime.Today;
            // Set before the method and after the currency, since the proposal depends on the
            // chosen currency.
            Rate = ProposedRate();
            SelectedMethod = methods[0];
            Amount = initialAmount is { } proposed ? DecimalParser.Format(proposed) : string.Empty;
            IsAdvance = suggestAdvance;
        }

        // A cancelled order takes refunds only, which the hint says.
        Hint = order.Status == OrderStatus.Cancelled ? loc["Payment_HintCancelled"] : string.Empty;
        // The loaded values are the starting state, so the form opens unchanged.
        EndInitialization();
    }

    /// <summary>The payment being fixed, or <c>null</c> for a new one.</summary>
    public OrderPayment? Existing => existing;

    public IReadOnlyList<Option<Currency>> Currencies => currencies;

    public IReadOnlyList<Option<PaymentMethod>> Methods => methods;

    public string OrderCurrencyText => orderCurrency.ToString();

    [ObservableProperty]
    private DateTime? date;

    [ObservableProperty]
    private string amount = string.Empty;

    [ObservableProperty]
    private Option<Currency> selectedCurrency = null!;

    [ObservableProperty]
    private string rate = string.Empty;

    [ObservableProperty]
    private Option<PaymentMethod> selectedMethod = null!;

    [ObservableProperty]
    private bool isAdvance;

    [ObservableProperty]
    private string note = string.Empty;

    public string Hint { get; }

    public bool HasHint => Hint.Length > 0;

    /// <summary>Whether the rate field matters at all - not when the payment is in the order's own currency.</summary>
    public bool IsRateNeeded => SelectedCurrency.Value != orderCurrency;

    /// <summary>
    /// What the field under the rate says it means, naming both currencies.
    /// "Exchange rate" alone reads backwards: is one euro 4.3 Saudi, or 4.3 euros? Saying which makes that question unnecessary.
    /// </summary>
    public string RateLabel => Loc.Format(JgGelol.ti.gW(), SelectedCurrency.Value, orderCurrency);

    /// <summary>What the amount comes to in the order's own currency.</summary>
    public string ConversionText
    {
        get => conversionText;
        private set => SetProperty(ref conversionText, value);
    }
    protected override string AddTitleKey => JgGelol.ti.gw();
    protected override string EditTitleKey => JgGelol.ti.gX();

    /// <summary>
    /// The entered values as core input. An amount the parser rejects becomes zero, a rate that is not needed or not readable is left out;
    /// whether the values are acceptable is decided by <see cref="Validate"/>.
    /// </summary>
    public PaymentInput CreateInput() => new(
        Date is { } d ? DateOnly.FromDateTime(d) : DateOnly.FromDateTime(DateTime.Today),
        ParseNumber(Amount) ?? 0m,
        SelectedCurrency.Value,
        IsRateNeeded ? ParseNumber(Rate) : null,
        SelectedMethod.Value,
        IsAdvance,
        string.IsNullOrWhiteSpace(Note) ? null : Note.Trim());

    protected override void Validate(ErrorCollector errors)
    {
        errors.NotNull(JgGelol.ti.bP(), Date);
        // The range runs below zero, so negative amounts, as refunds, pass this check.
        var amount = errors.Number(JgGelol.ti.CN(), Amount, -MaxAmount, MaxAmount);
        if (IsRateNeeded)
            errors.Number(JgGelol.ti.Cn(), Rate, 0m, 1_000_000m, true);
        errors.MaxLength(JgGelol.ti.s(), Note, OrderPayment.NoteMaxLength);

        // Core checks run only once the amount reads and the rate has no error of its own, so the
        // same field is not reported twice.
        if (amount is not null && !errors.Has(JgGelol.ti.Cn()))
            foreach (var error in CreateInput().Validate(orderCurrency).Where(e => e.Field != JgGelol.ti.s()))
                errors.Add(error.Field == JgGelol.ti.Cn() ? JgGelol.ti.Cn() : JgGelol.ti.CN(), error);
    }

    /// <summary>
    /// The null check covers calls made before the currency has been assigned, when the field still
    /// holds its null! default.
    /// </summary>
    private string ProposedRate() => SelectedCurrency is not null
        && PaymentInput.ProposeRate(SelectedCurrency.Value, orderCurrency, converter) is { } value
        ? DecimalParser.Format(value)
        : string.Empty;

    /// <summary>An empty field stays empty - the amount then comes to nothing rather than to zero with a blank that was never filled in.</summary>
    private void RefreshConversion()
    {
        if (SelectedCurrency is null || !IsRateNeeded)
        {
            ConversionText = string.Empty;
            return;
        }

        var amount = ParseNumber(Amount);
        var rate = ParseNumber(Rate);
        // Zero or negative rates, or unreadable fields, show nothing rather than a misleading
        // converted figure.
        ConversionText = amount is not { } amountValue || rate is not { } rateValue || rateValue <= 0m
            ? string.Empty
            : Loc.Format(JgGelol.ti.gx(), OrderFormat.Money(Loc, PriceRounding.Round(amountValue * rateValue), orderCurrency));
    }

    private static decimal? ParseNumber(string text) => DecimalParser.TryParse(text, out var value) ? value : null;

    partial void OnAmountChanged(string value) => RefreshConversion();

    partial void OnSelectedCurrencyChanged(Option<Currency> value)
    {
        // A new currency replaces whatever rate was typed, with a proposal or an empty field.
        Rate = ProposedRate();
        // IsRateNeeded and RateLabel are computed, so changes to them are raised by hand.
        OnPropertyChanged(JgGelol.ti.gY());
        OnPropertyChanged(JgGelol.ti.gy());
        RefreshConversion();
    }

    partial void OnRateChanged(string value) => RefreshConversion();
}
