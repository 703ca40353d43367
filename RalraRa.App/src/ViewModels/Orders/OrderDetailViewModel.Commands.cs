using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.Core.Common;
using RalraRa.Core.Orders;
using RalraRa.Core.Pricing;
using RalraRa.Data.Services;
using RalraRa.Reports.Orders;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>
/// Вью-модель открытого заказа — шапка и список позиций.
/// </summary>
public sealed partial class OrderDetailViewModel : ObservableObject
{
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(PinProfilesCommand))]
    public partial bool CanPinProfiles { get; private set; }

    [ObservableProperty]
    public partial bool IsBusy { get; private set; }

    /// <summary>
    /// Подтянуть заказ из БД после обмена.
    /// </summary>
    public Task ReloadAsync()
    {
        return Mutate(() => RefreshAsync(null));
    }

    /// <summary>
    /// Язык изменился: списки валют и видов скидки строятся заново, выбранный вид скидки сохраняется.
    /// </summary>
    public void OnLanguageChanged()
    {
        // Only the enum value is kept: RefreshOptions replaces the option objects, so the old
        // selected instance would no longer be in DiscountKinds.
        var selectedDiscountKind = SelectedDiscountKind?.Value;
        isLoading = true;
        try
        {
            RefreshOptions();
            // If the saved value is missing from the new list, FirstOrDefault leaves the selection
            // null.
            SelectedDiscountKind = DiscountKinds.FirstOrDefault(option => option.Value == selectedDiscountKind);
        }
        finally
        {
            isLoading = false;
        }

        // Строки позиций и итоги содержат тексты текущего языка: их нужно собрать заново.
        Refresh(SelectedItem?.Item.Position);
    }

    /// <summary>Запоминает правку условий и сохраняет её в очереди операций заказа.</summary>
    private void CommitTerms()
    {
        // Skipped while isLoading is set, during header loading or option rebuilding, so programmatic
        // field updates are not saved as user edits.
        if (!isLoading)
        {
            // Counted before the save is queued, so a Refresh running in between already sees a
            // pending edit and keeps the header fields.
            loadVersion++;
            Mutate(CommitFieldsAsync);
        }
    }

    /// <summary>Текст ошибок введённых чисел — по одной строке на поле, '' значит всё верно.</summary>
    private string TermsValidationText()
    {
        var problems = new List<string>();
        if (savedTerms?.MarkupError is { } markupError)
        {
            problems.Add(Loc.Format(Keys.ValidationField, Loc[Keys.OrderMarkupLabel], Loc.Text(markupError), DecimalParser.Format(Order.MarkupPercent)));
        }

        if (savedTerms?.DiscountError is { } discountError)
        {
            // A percent discount is shown in the Keys.Percent unit, a fixed one in the order
            // currency code.
            var unit = Order.DiscountKind == DiscountKind.Percent ? Keys.Percent : Order.Currency.ToString();
            problems.Add(Loc.Format(Keys.ValidationField, Loc[Keys.OrderDiscountLabel], Loc.Text(discountError), DecimalParser.Format(Order.DiscountValue) + " " + unit));
        }

        if (AdvancePercentError() is { } advanceError)
        {
            problems.Add(advanceError);
        }

        return string.Join(Environment.NewLine, problems);
    }

    /// <summary>Показывает ошибки условий заказа; true — ошибок нет.</summary>
    private bool EnsureTermsValid()
    {
        if (TermsError.Length == 0)
        {
            return true;
        }

        services.Dialogs.ShowError(Loc.Format(Keys.TermsErrorFormat, TermsError));
        return false;
    }

    /// <summary>Меняет статус заказа.</summary>
    [RelayCommand]
    private Task ChangeStatus(StatusAction action)
    {
        // A null action does nothing, and the edit gate is checked before anything is queued.
        return action is null || !services.Gate.EnsureCanEdit()
            ? Task.CompletedTask
            : Mutate(() => RunStatusActionAsync(action));
    }

    [RelayCommand]
    private Task RefreshPrices()
    {
        return services.Gate.EnsureCanEdit()
            ? Mutate(RefreshPricingAsync)
            : Task.CompletedTask;
    }

    [RelayCommand]
    private Task RefreshSnapshot()
    {
        return services.Gate.EnsureCanEdit()
            ? Mutate(UpdateSnapshotAsync)
            : Task.CompletedTask;
    }

    [RelayCommand]
    private Task CompleteSnapshot()
    {
        return services.Gate.EnsureCanEdit()
            ? Mutate(CompleteSnapshotAsync)
            : Task.CompletedTask;
    }

    [RelayCommand(CanExecute = nameof(CanPinProfiles))]
    private Task PinProfiles()
    {
        return services.Gate.EnsureCanEdit()
            ? Mutate(PinItemsAsync)
            : Task.CompletedTask;
    }

    /// <summary>Показывает перенесённые номера штрихкодов на экране заказа.</summary>
    private string FormatBarcodeChanges(IEnumerable<PositionPins> changes)
    {
        return string.Join("; ", changes
            .Where(change => change.Pins.Count > 0)
            .Select(PinSummaryLine));
    }

    [RelayCommand(CanExecute = nameof(CanEditItem))]
    private Task EditItem()
    {
        return RunOnSelectedItemAsync(EditItemAsync);
    }

    [RelayCommand(CanExecute = nameof(CanEditItem))]
    private Task DuplicateItem()
    {
        return services.Gate.EnsureCanEdit()
            ? RunOnSelectedItemAsync(DuplicateItemAsync)
            : Task.CompletedTask;
    }

    [RelayCommand(CanExecute = nameof(CanEditItem))]
    private Task MoveUp()
    {
        // MoveUp and MoveDown shift by one place, upward with the negative offset.
        return !services.Gate.EnsureCanEdit()
            ? Task.CompletedTask
            : MoveSelectedAsync(-1);
    }

    [RelayCommand(CanExecute = nameof(CanEditItem))]
    private Task MoveDown()
    {
        return !services.Gate.EnsureCanEdit()
            ? Task.CompletedTask
            : MoveSelectedAsync(1);
    }

    [RelayCommand(CanExecute = nameof(CanEditItem))]
    private Task DeleteItem()
    {
        return services.Gate.EnsureCanEdit()
            ? RunOnSelectedItemAsync(DeleteItemAsync)
            : Task.CompletedTask;
    }

    private bool CanEditItem()
    {
        return SelectedItem is not null && IsEditable;
    }

    [RelayCommand]
    private Task Recalculate()
    {
        return Mutate(RecalculateCoreAsync);
    }

    /// <summary>Спрашивает подтверждение, если есть позиции с ошибками или незакреплённые профили.</summary>
    private bool ConfirmPositionChecks()
    {
        var message = Loc.PositionsQuestion(
            PositionCheck.Failures(Order, catalog),
            PositionCheck.Unpinned(Order));
        // No question is asked when neither failing nor unpinned positions exist, which returns
        // null; otherwise the user's answer decides.
        return message is null || services.Dialogs.Confirm(message);
    }

    /// <summary>Выбор языка для PDF.</summary>
    public IReadOnlyList<LanguageOption> DocumentLanguages => LanguageOption.All(Loc);

    /// <summary>Выбранный язык документов. Меняет только печатные формы, не интерфейс.</summary>
    [ObservableProperty]
    public partial LanguageOption SelectedDocumentLanguage { get; set; }

    /// <summary>Язык PDF — выбранный, иначе язык приложения.</summary>
    private string DocumentLanguage =>
        SelectedDocumentLanguage?.Code ?? Loc.Language;

    /// <summary>Печать документов из бокового меню.</summary>
    [RelayCommand]
    private Task PrintConfirmation() => PrintAsync(Keys.ForAcceptance, QuotePdf, forceApply: true);

    [RelayCommand]
    private Task PrintOffer() => PrintAsync(Keys.ForOffer, QuotePdf);

    [RelayCommand]
    private Task PrintProductionSheet()
    {
        return PrintAsync(Keys.ForProductionSheet, PositionsSheetPdf, confirm: ConfirmGlassRules);
    }

    /// <summary>Предупреждения правил стекла; без предупреждений вопрос не задаётся.</summary>
    private bool ConfirmGlassRules()
    {
        var warnings = GlassRuleCheck.Warnings(Order, catalog);
        // Printing continues without a question when there are no glass rule warnings.
        return warnings.Count == 0 || services.Dialogs.Confirm(Loc.GlassRulesQuestion(warnings));
    }

    /// <summary>The supply order is the glass order and the hardware list, one file each.</summary>
    [RelayCommand]
    private async Task PrintSupplyOrder()
    {
        await PrintAsync(Keys.ForSupply, GlassOrderPdf);
        await PrintAsync(Keys.ForHardwareList, HardwareListPdf);
    }

    /// <summary>Печатает документ в очереди операций заказа.</summary>
    private Task PrintAsync(string label, PdfExportService.Generator report, bool forceApply = false, Func<bool> confirm = null)
    {
        return Mutate(() => ExportAsync(!forceApply, confirm, label, report));
    }

    /// <summary>Сдвигает выбранную позицию на указанное число мест.</summary>
    private Task MoveSelectedAsync(int offset)
    {
        return RunOnSelectedItemAsync(item => MoveItemAsync(item, offset));
    }

    /// <summary>Выполняет действие над выбранной позицией в очереди операций заказа.</summary>
    private Task RunOnSelectedItemAsync(Func<OrderItem, Task> action)
    {
        // The id is captured now, before the exclusive queue runs the action, so a later change of
        // selection does not redirect the action to another position.
        var itemId = SelectedItem?.Item.Id;
        return Mutate(() => RunOnItemAsync(item => item.Id == itemId, action));
    }

    /// <summary>Показывает ошибки проверки одним сообщением, по строке на ошибку.</summary>
    private void ShowErrors(IReadOnlyList<ValidationError> errors)
    {
        // With an empty list no dialog is shown.
        if (errors.Count > 0)
        {
            services.Dialogs.ShowError(string.Join(Environment.NewLine, errors.Select(Loc.Text)));
        }
    }

    /// <summary>Списки валют и видов скидки на текущем языке.</summary>
    private void RefreshOptions()
    {
        Currencies = Loc.EnumOptions<Currency>();
        DiscountKinds = Loc.EnumOptions<DiscountKind>();
    }

    /// <summary>Заполняет поля шапки из заказа; поля с неверным вводом не перезаписываются.</summary>
    private void LoadHeader()
    {
        // A locked order drops any pending input errors, so every header field below is reloaded
        // from the stored order.
        if (!Order.IsEditable)
        {
            savedTerms = null;
            _advancePercentError = null;
        }

        // Advance text is rewritten only when it has no input error, keeping the invalid text
        // visible next to its message.
        if (_advancePercentError is null)
        {
            AdvancePercentText = Order.AdvancePercent is { } advancePercent
                ? DecimalParser.Format(advancePercent)
                : string.Empty;
        }

        Date = Order.Date.ToDateTime(TimeOnly.MinValue);
        SelectedCustomer = Customers.FirstOrDefault(option => option.Value == Order.CustomerId);
        SelectedCurrency = Currencies.FirstOrDefault(option => option.Value == Order.Currency);
        // Markup and discount follow the same rule: a field with an input error keeps the typed
        // text instead of the stored value.
        if (savedTerms?.MarkupError is null)
        {
            MarkupText = DecimalParser.Format(Order.MarkupPercent);
        }

        if (savedTerms?.DiscountError is null)
        {
            SelectedDiscountKind = DiscountKinds.FirstOrDefault(option => option.Value == Order.DiscountKind);
            DiscountText = DecimalParser.Format(Order.DiscountValue);
        }

        Note = Order.Note ?? string.Empty;
        QuoteTerms = Order.QuoteTerms ?? string.Empty;
        // Empty text means no errors; EnsureTermsValid relies on the length being zero.
        TermsError = TermsValidationText();
    }

    /// <summary>
    /// Пересобирает строки позиций, итоги и состояние команд по текущему заказу.
    /// Шапка перечитывается, только если нет несохранённых правок условий.
    /// </summary>
    private void Refresh(int? focusPosition = null)
    {
        catalog = pricingData.CatalogOf(Order);
        // A non-zero loadVersion means a terms edit was queued by CommitTerms, so the header is left alone
        // and the user's typing is not overwritten by the stored order.
        if (loadVersion == 0)
        {
            // isLoading stays true while the header fields are filled, so their change handlers reach
            // CommitTerms without queuing a save of the values just read back.
            isLoading = true;
            try
            {
                LoadHeader();
            }
            finally
            {
                isLoading = false;
            }
        }

        // Closed orders never get unpinned warnings, so no row shows one and the pin button stays
        // hidden.
        var unpinned = Order.Status == OrderStatus.Cancelled
            ? new Dictionary<int, UnpinnedPosition>()
            : PositionCheck.Unpinned(Order).ToDictionary(position => position.Position);
        var totals = Order.CalculateTotals(pricingData.Vat);
        var customerPrices = Order.CustomerPrices(totals);
        var profit = OrderProfit.Calculate(Order, totals);

        Items.Clear();
        foreach (var item in Order.OrderedItems)
        {
            // Rows are built in Order.OrderedItems sequence, so the row count before the add is
            // the item's index into customerPrices.Lines and profit.Items; both lists must follow
            // the same order and length as OrderedItems, or prices land on the wrong row.
            var index = Items.Count;
            // Without a unit material price a row shows placeholders instead of unit, customer and
            // total amounts; profit is still taken from profit.Items.
            var hasStandardPrice = item.UnitMaterialPrice.HasValue;
            Items.Add(new OrderItemRow(
                item,
                OrderFormat.Size(item.WidthMm, item.HeightMm),
                hasStandardPrice ? OrderFormat.Amount(Loc, item.UnitPrice) : Keys.NoAmount,
                hasStandardPrice ? OrderFormat.Amount(Loc, customerPrices.Lines[index].UnitPrice) : Loc[Keys.NoCustomerPrice],
                hasStandardPrice ? OrderFormat.Amount(Loc, customerPrices.Lines[index].Total) : Keys.NoAmount,
                ProfitText.Of(Loc, profit.Items[index]),
                !item.IsPriceComplete,
                unpinned.TryGetValue(item.Position, out var pin) ? Loc.Text(pin.ToWarning()) : null));
        }

        SelectedItem = Items.FirstOrDefault(row => row.Item.Position == focusPosition);
        HasIncompletePrices = Items.Any(row => row.IsPriceIncomplete);
        HasUnpinned = unpinned.Count > 0;
        // The button is shown only for statuses where CanPinLocked allows pinning, and only when
        // some position is unpinned.
        ShowPinProfiles = HasUnpinned && OrderStatusRules.CanPinLocked(Order.Status);
        // It is enabled only if at least one item can still change its product scope; the
        // attribute on CanPinProfiles refreshes PinProfilesCommand.
        CanPinProfiles = ShowPinProfiles && Order.OrderedItems.Any(item => !item.IsPriceFixed);
        IsOutdated = catalog.IsOutdated;
        // Set only for frozen prices with a snapshot present, in a pinnable status, with at least
        // one failing position check.
        IsSnapshotIncomplete =
            Order.IsPriceFrozen && !IsSnapshotMissing && OrderStatusRules.CanPinLocked(Order.Status)
            && PositionCheck.Failures(Order, catalog).Count > 0;
        StatusActions = OrderStatusRules.AllowedTargets(Order.Status)
            .Select(CreateStatusAction)
            .ToList();
        Totals = TotalLines(totals);
        ApplyProfit(customerPrices, profit);
        UpdatePayments();
        // These properties have no backing field change here, so their bindings are raised by hand
        // after the catalog and order are read again.
        OnPropertyChanged(nameof(StatusText));
        OnPropertyChanged(nameof(FrozenText));
        OnPropertyChanged(nameof(IsEditable));
        OnPropertyChanged(nameof(IsFrozen));
        OnPropertyChanged(nameof(IsSnapshotMissing));
        OnPropertyChanged(nameof(Number));
        // The item commands depend on SelectedItem and IsEditable through CanEditItem, so their
        // state is refreshed after the selection is restored.
        EditItemCommand.NotifyCanExecuteChanged();
        OpenInConstructorCommand.NotifyCanExecuteChanged();
        DuplicateItemCommand.NotifyCanExecuteChanged();
        MoveUpCommand.NotifyCanExecuteChanged();
        MoveDownCommand.NotifyCanExecuteChanged();
        DeleteItemCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Строки итогов заказа для экрана.</summary>
    private List<TotalLine> TotalLines(OrderTotals totals)
    {
        return OrderTotalsText.Lines(Order, totals, Loc.Culture, null).Select(ToTotalLine).ToList();
    }

    /// <summary>Строки доборов выбранного заказа.</summary>
    public ObservableCollection<OrderExtraRow> Extras => extras;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(EditExtraCommand), nameof(DeleteExtraCommand), nameof(MoveExtraUpCommand), nameof(MoveExtraDownCommand))]
    public partial OrderExtraRow SelectedExtra { get; set; }

    public bool HasExtras => Extras.Count > 0;

    [ObservableProperty]
    public partial bool HasIncompleteExtras { get; private set; }

    [ObservableProperty]
    public partial ProfitText Profit { get; private set; }

    [ObservableProperty]
    public partial bool IsProfitUnknown { get; private set; }

    [ObservableProperty]
    public partial string LossText { get; private set; }
}
