/*
 * Builds the extras list and profit lines of the order detail screen, runs the extra commands and
 * checks currency changes. ApplyProfit walks ExtraIndex, whose order must match the price and
 * profit lines it reads by index, then restores the selection and re-evaluates the extra commands.
 * Each extra command, except adding, acts on the selected extra through EditExtrasAsync, which
 * checks the edit gate and then hands the change to Mutate. ChangeCurrency, CurrencyError and
 * ConfirmIncompleteExtras check the order's amounts and report through dialogs or returned text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App.Localization;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Core.Pricing;
using RalraRa.Data;
using RalraRa.Reports.Pdf;
namespace RalraRa.App.ViewModels.Orders;

public sealed partial class OrderDetailViewModel : ObservableObject
{
    /// <summary>Rebuilds the extras panel and the profit lines from fresh prices.</summary>
    private void ApplyProfit(CustomerPrices prices, OrderProfit profit)
    {
        // Keep the selected extra selected across the rebuild.
        var selectedExtraId = SelectedExtra?.Line.Id;
        Extras.Clear();
        var index = 0;
        foreach (var (extra, item) in ExtraIndex())
        {
            var line = prices.Lines[Order.Items.Count + index];
            // Pieces show only the number while other units get the separator and unit name; an
            // extra without a quantity or unit price shows a placeholder, and an uncalculated
            // total shows NoAmount.
            Extras.Add(new OrderExtraRow(
                extra,
                item,
                item is null ? Loc[Keys.OrderExtraStandalone] : ItemLabel(item),
                extra.Quantity is { } quantity
                    ? extra.Unit == ExtraUnit.Piece
                        ? FormatQuantity(quantity)
                        : FormatQuantity(quantity) + UnitSeparator + Loc.EnumText(extra.Unit)
                    : Loc[Keys.OrderExtraNotSetYet],
                extra.UnitPrice is not null ? OrderFormat.Amount(Loc, line.UnitPrice) : Loc[Keys.OrderExtraNotSetYet],
                extra.IsCalculated ? OrderFormat.Amount(Loc, line.Total) : NoAmount,
                ProfitText.Of(Loc, profit.Extras[index]),
                ChangeNote(extra)));
            index++;
        }

        // Falls back to no selection when the previously selected extra is gone or nothing was
        // selected.
        SelectedExtra = Extras.FirstOrDefault(row => row.Line.Id == selectedExtraId);
        // Free extras never count as incomplete.
        HasIncompleteExtras = Extras.Any(row => !row.Line.IsFree && row.IsIncomplete);
        Profit = ProfitText.Of(Loc, profit.Total);
        // An unknown total cost marks the profit unknown only when the order has content.
        IsProfitUnknown = profit.Total.Cost is null && !Order.IsEmpty;
        // Item losses are matched by position in OrderedItems, the order profit.Items follows;
        // extra losses come from the rows just built.
        var lossNames = Order.OrderedItems
            .Where((_, position) => profit.Items[position].IsLoss)
            .Select(ItemLabel)
            .Concat(Extras
                .Where(row => row.Profit.IsLoss)
                .Select(row => row.Line.Name))
            .ToList();
        // Named losses take precedence; the whole-order notice appears only when no single line is
        // at a loss but the total is.
        LossText = lossNames.Count > 0
            ? Loc.Format(Keys.OrderAtALoss, string.Join(ListSeparator, lossNames))
            : profit.Total.IsLoss ? Loc[Keys.OrderAtTotalLoss] : string.Empty;
        // The extra commands depend on the rebuilt rows and selection, so each is re-evaluated
        // here.
        OnPropertyChanged(nameof(HasExtras));
        AddExtraCommand.NotifyCanExecuteChanged();
        EditExtraCommand.NotifyCanExecuteChanged();
        DeleteExtraCommand.NotifyCanExecuteChanged();
        MoveExtraUpCommand.NotifyCanExecuteChanged();
        MoveExtraDownCommand.NotifyCanExecuteChanged();
    }

    // ─── Extras ───────────────────────────────────────────────────────────────

    /// <summary>Every extra in the order the list shows: each position's first, then the standalone ones.</summary>
    private IEnumerable<(OrderExtra Extra, OrderItem? Item)> ExtraIndex()
        => Order.OrderedItems.SelectMany(item => item.OrderedExtras.Select(extra => (extra, (OrderItem?)item)))
            .Concat(Order.Extras.OrderBy(extra => extra.Position).Select(extra => (extra, (OrderItem?)null)));

    /// <summary>
    /// Joins position and name, so position 3 named Frame gives "3 Frame".
    /// </summary>
    private static string ItemLabel(OrderItem item) => $"{item.Position} {item.Name}";

    /// <summary>
    /// Uses the order's quantity digits with the localizer's culture, so separators follow the UI
    /// language.
    /// </summary>
    private string FormatQuantity(decimal value)
        => value.ToString(OrderFormat.QuantityDigits, Loc.Culture);

    /// <summary>What an extra's manual quantity or price replaced, or null when nothing was replaced.</summary>
    private string? ChangeNote(OrderExtra extra)
    {
        // Free extras get no note, whatever their manual flags.
        if (extra.IsFree)
            return null;
        List<string> notes = [];
        // A manual quantity is noted only when a calculated one exists and differs, e.g. manual 5
        // over calculated 4 notes 4.
        if (extra.IsQuantityManual && extra.AutoQuantity is { } automatic && automatic != extra.Quantity)
            notes.Add(Loc.Format(Keys.OrderExtraCalculatedQuantity, FormatQuantity(automatic)));
        // A manual price notes the catalog price it replaced, or that the catalog had none.
        if (extra.IsPriceManual)
            notes.Add(extra.CatalogPrice is { } catalogPrice
                ? Loc.Format(Keys.OrderExtraCatalogPrice, OrderFormat.Amount(Loc, catalogPrice))
                : Loc[Keys.OrderExtraNotPricedYet]);
        return notes.Count > 0 ? string.Join(LineJoiner, notes) : null;
    }

    [RelayCommand(CanExecute = nameof(IsEditable))]
    private Task AddExtra()
    {
        // Captured before the gate check; a null id is passed on when no item is selected.
        var itemId = SelectedItem?.Item.Id;
        return services.Gate.EnsureCanEdit()
            ? Mutate(() => AddExtraAsync(itemId))
            : Task.CompletedTask;
    }

    /// <summary>
    /// Edit and delete share the EditExtrasAsync path and differ only in the action handed over.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanEditExtra))]
    private Task EditExtra()
        => EditExtrasAsync(EditExtraAsync);

    [RelayCommand(CanExecute = nameof(CanEditExtra))]
    private Task DeleteExtra()
        => EditExtrasAsync(DeleteExtraAsync);

    [RelayCommand(CanExecute = nameof(CanEditExtra))]
    private Task MoveExtraUp() => MoveExtraAsync(-1);

    [RelayCommand(CanExecute = nameof(CanEditExtra))]
    private Task MoveExtraDown() => MoveExtraAsync(1);

    /// <summary>Moves the selected extra one step within its own order position or standalone list.</summary>
    private Task MoveExtraAsync(int step) => EditExtrasAsync((extra, item) =>
    {
        // Standalone extras are sorted by Position as in ExtraIndex; an item's extras come from
        // its OrderedExtras.
        OrderExtra[] list = item is null ? [.. Order.Extras.OrderBy(e => e.Position)] : [.. item.OrderedExtras];
        var index = Array.IndexOf(list, extra);
        var target = index + step;
        // Moving past either end does nothing, e.g. moving the first extra up gives target -1.
        if (target < 0 || target >= list.Length)
            return Task.CompletedTask;
        // Positions are the list's order, so moving the row moves its position.
        var (extraPosition, targetPosition) = (extra.Position, list[target].Position);
        // Swapping the two Position values exchanges the rows, e.g. positions 1 and 2 at indexes 0
        // and 1 with step -1 give the selected extra 1 and its neighbour 2.
        list[target].Position = extraPosition;
        extra.Position = targetPosition;
        return Task.CompletedTask;
    });

    /// <summary>
    /// Needs both a selected extra and an editable order; ApplyProfit re-evaluates this after each
    /// rebuild.
    /// </summary>
    private bool CanEditExtra() => SelectedExtra is not null && IsEditable;

    /// <summary>Runs a change to the selected extra once the order may be edited.</summary>
    private Task EditExtrasAsync(Func<OrderExtra, OrderItem?, Task> action)
    {
        // The id is captured now so ApplyExtrasChangeAsync receives the extra selected when the
        // command started.
        var selectedId = SelectedExtra?.Line.Id;
        return services.Gate.EnsureCanEdit() ? Mutate(() => ApplyExtrasChangeAsync(action, selectedId)) : Task.CompletedTask;
    }

    private OrderExtraEditorViewModel BuildExtraEditor(OrderExtra? extra, OrderItem? item)
    {
        var editor = new OrderExtraEditorViewModel(
            Loc, extra, item, Order.OrderedItems.ToList(), pricingData.Extras,
            ApplyExtraPricing,
            Order.Currency);
        // The save handler only reports success, so saving in the editor does no work of its own
        // here.
        editor.SetSaveHandler(() => Task.FromResult(true));
        return editor;
    }

    /// <summary>The item's profit under a trial unit price and quantity (for the editor).</summary>
    private ProfitLine ItemPreview(OrderItem item, decimal? unitPrice, int quantity)
    {
        // The real price and quantity are kept so the finally block restores them even if the
        // calculation throws.
        var (price, count) = (item.FixedUnitPrice, item.Quantity);
        item.FixedUnitPrice = unitPrice;
        item.Quantity = quantity;
        try
        {
            // The whole order is recalculated with the trial values, and the item's line is picked
            // by its index in OrderedItems, the order profit.Items follows.
            return OrderProfit.Calculate(Order, Order.CalculateTotals(pricingData.Vat)).Items[Order.OrderedItems.ToList().IndexOf(item)];
        }
        finally
        {
            (item.FixedUnitPrice, item.Quantity) = (price, count);
        }
    }

    // ─── Currency ─────────────────────────────────────────────────────────────

    /// <summary>Whether a currency change was carried out.</summary>
    private bool ChangeCurrency(Currency currency)
    {
        var from = Order.Currency;
        // Choosing the current currency counts as done.
        if (currency == from)
            return true;

        // An order without manual amounts needs no rate.
        var hasManualAmounts = Order.HasManualAmounts;
        // && binds tighter than ||, so rates for both currencies are needed only when manual
        // amounts exist.
        var canChange = !hasManualAmounts || pricingData.Rates.HasRate(from) && pricingData.Rates.HasRate(currency);
        // Recorded payments block the change outright, and their error replaces the missing-rate
        // one.
        if (payments.Count > 0)
        {
            services.Dialogs.ShowError(Loc[Keys.OrderCurrencyHasPayments]);
            canChange = false;
        }
        else if (!canChange)
            services.Dialogs.ShowError(Loc.Format(Keys.OrderRateMissing, from, currency));

        if (canChange)
        {
            // Orders with manual amounts ask first; declining falls through to the reset below.
            if (!hasManualAmounts || services.Dialogs.Confirm(Loc.Format(Keys.OrderCurrencyNoticeKeepAmounts, from, currency)))
            {
                // Order.ChangeCurrency may still refuse; a false result also leads to the reset.
                if (Order.ChangeCurrency(currency, pricingData.Rates))
                {
                    // The discount text is reloaded from the order only when the saved terms hold
                    // no discount error, with isLoading raised just for the write.
                    if (savedTerms?.DiscountError is null)
                    {
                        isLoading = true;
                        DiscountText = DecimalParser.Format(Order.DiscountValue);
                        isLoading = false;
                    }
                    return true;
                }
            }
        }

        // The picker rebound to the new selection; put it back to the order's currency.
        isLoading = true;
        // FirstOrDefault leaves the picker empty if the old currency is not among the options.
        SelectedCurrency = Currencies.FirstOrDefault(option => option.Value == from);
        isLoading = false;
        return false;
    }

    /// <summary>The amounts this order cannot carry in its own currency, or null when all is well.</summary>
    private string? CurrencyError()
    {
        // Problems are joined one per line; with none the result is null.
        List<string> problems = [];
        // An item with a fixed unit price is listed only when the order's currency has no rate.
        var missingRates = Order.OrderedItems
            .Where(item => item.FixedUnitPrice is not null && !pricingData.Rates.HasRate(Order.Currency))
            .Select(item => item.Position).ToList();
        if (missingRates.Count > 0)
            problems.Add(Loc.Format(Keys.OrderItemsRateMissing, string.Join(ListSeparator, missingRates)));
        // Any loss text from ApplyProfit counts as a problem too.
        if (LossText.Length > 0)
            problems.Add(LossText);
        return problems.Count > 0 ? string.Join(LineSeparator, problems) : null;
    }

    /// <summary>Whether the order may go on, asking first when some extras are still incomplete.</summary>
    private bool ConfirmIncompleteExtras()
    {
        // Item and standalone extras both count; free ones and those with a unit price are
        // skipped.
        var names = Order.AllExtras.Where(extra => !extra.IsFree && extra.UnitPrice is null).Select(extra => extra.Name)
            .ToList();
        // With no such names it returns true without asking.
        return names.Count == 0
            || services.Dialogs.Confirm(Loc.Format(Keys.OrderExtrasIncomplete, string.Join(ListSeparator, names)));
    }
}
