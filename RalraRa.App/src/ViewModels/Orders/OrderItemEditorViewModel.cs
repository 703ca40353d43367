using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Common;
using RalraRa.Core.Orders;
using RalraRa.Core.Pricing;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>
/// Edits one order item: its name, note and quantity, and an optional fixed
/// unit price. The fixed price is optional, so by default the item is priced
/// by the order.
///
/// The order passes in a function rather than the profit itself, because the
/// profit depends on the order's pricing, which the item does not know. That
/// lets the dialog show the profit while the price is still being typed.
/// </summary>
public sealed partial class OrderItemEditorViewModel : EditorViewModel
{
    private readonly Func<decimal?, int, ProfitLine> _profitAt;
    private readonly string _currency;

    public OrderItemEditorViewModel(
        Loc loc,
        OrderItem item,
        Currency currency,
        Func<decimal?, int, ProfitLine> profitAt) : base(loc, isNew: false)
    {
        _profitAt = profitAt;
        _currency = currency.ToString();

        FixedPrice = item.FixedUnitPrice is { } price
            ? DecimalParser.Format(price)
            : string.Empty;

        Name = item.Name;
        Note = item.Note ?? string.Empty;
        Quantity = item.Quantity.ToString(loc.Culture);

        // Initialization ends before the first profit is worked out, so the values set above are
        // not taken as user edits.
        EndInitialization();
        RecalculateProfit();
    }

    public string CurrencyText => _currency;

    partial void OnFixedPriceChanged(string value) => RecalculateProfit();
    partial void OnQuantityChanged(string value) => RecalculateProfit();

    /// <summary>
    /// The profit under the price being typed, so the dialog shows it.
    /// While no fixed price is set, null is passed on as the price.
    /// Nothing changes while the quantity or the price cannot be read.
    /// </summary>
    private void RecalculateProfit()
    {
        // Quantity is checked for null before it is parsed. An unreadable quantity or price leaves
        // the last profit and loss flag shown instead of clearing them.
        if (Quantity is null
            || ParseQuantity(Quantity) is not { } quantity
            || !TryParsePrice(out var fixedPrice))
        {
            return;
        }

        // The price is rounded before it is passed on, so the preview matches what ApplyTo stores.
        var profit = _profitAt(fixedPrice, quantity);
        var text = global::RalraRa.App.ViewModels.Orders.ProfitText.Of(Loc, profit);

        ProfitText = Loc.Format(
            Keys.ProfitPreview_Format,
            text.Cost,
            text.Sale,
            text.Profit,
            text.Margin,
            text.MarkupOnCost);

        IsLoss = profit.IsLoss;
    }

    /// <summary>
    /// The fixed price as typed, already rounded. A field left empty is not
    /// a zero: it gives null and succeeds. A price that cannot be read or is
    /// negative fails.
    /// </summary>
    private bool TryParsePrice(out decimal? price)
    {
        price = null;

        if (string.IsNullOrWhiteSpace(FixedPrice))
        {
            return true;
        }

        // A negative price fails here, so it is never passed to the profit function.
        if (!DecimalParser.TryParse(FixedPrice, out var value) || value < 0)
        {
            return false;
        }

        price = PriceRounding.Round(value);
        return true;
    }

    [ObservableProperty]
    public partial string? Note { get; set; }

    [ObservableProperty]
    public partial string? Name { get; set; }

    [ObservableProperty]
    public partial string? Quantity { get; set; }

    [ObservableProperty]
    public partial string FixedPrice { get; set; }

    [ObservableProperty]
    public partial string ProfitText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial bool IsLoss { get; private set; }

    protected override string AddTitleKey => Keys.FixedPrice_Header;
    protected override string EditTitleKey => Keys.FixedPrice_Header;

    public void ApplyTo(OrderItem item)
    {
        // Name must not be null here. Validation requires it before this is called.
        item.Name = Name!.Trim();
        item.Note = string.IsNullOrWhiteSpace(Note) ? null : Note.Trim();
        // An unreadable quantity keeps the item's current quantity rather than failing.
        item.Quantity = ParseQuantity(Quantity) ?? item.Quantity;
        // An unreadable or negative price keeps the current fixed price. An empty field clears it
        // to null.
        item.FixedUnitPrice = TryParsePrice(out var price) ? price : item.FixedUnitPrice;
    }

    /// <summary>
    /// A whole quantity from 1 to 10 000, or null when the text is not one.
    /// </summary>
    public static int? ParseQuantity(string? text)
        => DecimalParser.TryParse(text, out var value)
            && value == decimal.Truncate(value)
            && value >= 1
            && value <= OrderItem.MaxQuantity
                ? (int)value
                : null;

    protected override void Validate(ErrorCollector errors)
    {
        errors.Required(nameof(Name), Name, OrderItem.NameMaxLength);
        errors.MaxLength(nameof(Note), Note, 500);
        // The price is checked against 0 to 1 000 000.
        errors.Number(nameof(FixedPrice), FixedPrice, 0m, 1_000_000m, false, false);

        ValidateQuantity(errors, nameof(Quantity), Quantity);
    }

    public static void ValidateQuantity(ErrorCollector errors, string property, string? text)
    {
        // The range check allows fractions, so a whole number is checked separately. Number gives
        // no value when the text already failed, which avoids a second error.
        if (errors.Number(property, text, 1m, OrderItem.MaxQuantity, false, true) is { } value
            && value != decimal.Truncate(value))
        {
            errors.Add(property, Keys.Validation_WholeNumber);
        }
    }
}
