using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Core.Pricing;
using RalraRa.Core.Snapshots;
using RalraRa.Data.Services;

using RalraRa.Localization;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>Order detail: items, status actions, totals and payments.</summary>
public sealed partial class OrderDetailViewModel : ObservableObject
{
    private readonly OrderServices services;
    private readonly OrdersViewModel orders;
    /// <summary>
    /// Admits one holder at a time; the count starts at one and is capped at one.
    /// </summary>
    private readonly SemaphoreSlim gate = new(1, 1);
    private PricingData pricingData;
    private OrderCatalog catalog;
    private bool isLoading;
    /// <summary>
    /// A counter kept next to isLoading, presumably so a load can tell whether a newer one has
    /// started since.
    /// </summary>
    private int loadVersion;
    private OrderTermsInput savedTerms;

    /// <summary>
    /// Private: instances are built only through code in this class, which supplies the order
    /// together with its pricing data, customers, payments and advance percent.
    /// </summary>
    private OrderDetailViewModel(OrderServices services, OrdersViewModel orders, Order order, PricingData pricingData, IReadOnlyList<CustomerSummary> customers, IReadOnlyList<OrderPayment> payments, decimal advancePercent)
    {
        this.services = services;
        this.orders = orders;
        this.pricingData = pricingData;
        // The catalog comes from the pricing data for this particular order, so IsSnapshotMissing
        // reflects this order's snapshot rather than a shared catalog.
        this.catalog = pricingData.CatalogOf(order);
        this.Order = order;
        this.payments = payments;
        this.advancePercent = advancePercent;
        this.customers = customers.Select(c => new Option<int>(c.Customer.Id, c.Customer.Name)).ToList();
        // Order fields must be loaded before the items are rebuilt, and the order must already be
        // assigned, because both read from Order.
        this.LoadOrderFields();
        this.Refresh(null);
        // Falls back to the first document language when none matches the order, so
        // DocumentLanguages must never be empty here or indexing throws.
        this.SelectedDocumentLanguage = this.DocumentLanguages.FirstOrDefault(this.IsCurrentLanguage) ?? this.DocumentLanguages[0];
    }

    private Loc Loc => this.services.Loc;

    /// <summary>The order being edited.</summary>
    public Order Order 
    {
        get 
        {
            return this.order;
        }

        private set 
        {
            this.order = value;
        }
    }

    private Order order;
    /// <summary>The order number.</summary>
    public string Number 
    {
        get 
        {
            return this.Order.Number;
        }
    }

    private IReadOnlyList<Option<int>> customers;
    /// <summary>Customers available for selection.</summary>
    public IReadOnlyList<Option<int>> Customers 
    {
        get 
        {
            return this.customers;
        }
    }

    [ObservableProperty]
    public partial IReadOnlyList<Option<Currency>> Currencies { get; private set; } = Array.Empty<Option<Currency>>();

    [ObservableProperty]
    public partial IReadOnlyList<Option<DiscountKind>> DiscountKinds { get; private set; } = Array.Empty<Option<DiscountKind>>();

    /// <summary>The order date.</summary>
    [ObservableProperty]
    public partial DateTime? Date { get; set; }

    [ObservableProperty]
    public partial Option<int> SelectedCustomer { get; set; }

    [ObservableProperty]
    public partial Option<Currency> SelectedCurrency { get; set; }

    /// <summary>Markup percent as typed by the user.</summary>
    [ObservableProperty]
    public partial string MarkupText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial Option<DiscountKind> SelectedDiscountKind { get; set; }

    /// <summary>Discount value as typed by the user.</summary>
    [ObservableProperty]
    public partial string DiscountText { get; set; } = string.Empty;

    /// <summary>Order note.</summary>
    [ObservableProperty]
    public partial string Note { get; set; } = string.Empty;

    /// <summary>Quote commercial terms as typed by the user.</summary>
    [ObservableProperty]
    public partial string QuoteTerms { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string TermsError { get; private set; } = string.Empty;

    /// <summary>The status text, from the resources.</summary>
    public string StatusText { get => this.Loc.EnumText(this.Order.Status); }

    /// <summary>Whether the order can still be edited.</summary>
    public bool IsEditable { get => this.Order.IsEditable; }

    /// <summary>"Frozen on …" / "… snapshot from …".</summary>
    public string FrozenText
    {
        get
        {
            var parts = new List<string>();
            // The freeze time is shown only while prices are frozen; a stored time on an unfrozen
            // order is ignored.
            if (this.Order.IsPriceFrozen && this.Order.PriceFrozenAtUtc is { } frozenAt)
            {
                parts.Add(this.Loc.Format(Keys.FrozenOn, frozenAt.ToLocalTime().ToString(Keys.DateTimeFormat, this.Loc.Culture)));
            }

            // Snapshot details appear only for frozen orders, so an unfrozen order with a snapshot
            // still gets no snapshot text.
            if (this.Order.IsPriceFrozen && this.Order.Snapshot is { } snapshot)
            {
                // The format key is built by appending the snapshot origin to the SnapshotFrom
                // prefix, so each origin needs its own resource entry.
                parts.Add(this.Loc.Format($"{Keys.SnapshotFrom}{snapshot.Origin}", snapshot.TakenAtUtc.ToLocalTime().ToString(Keys.DateTimeFormat, this.Loc.Culture)));
            }

            // With neither part present the result is an empty string, and with one part there is
            // no separator.
            return string.Join(Keys.MarkupSeparator, parts);
        }
    }

    /// <summary>Whether the order's catalog snapshot has a problem.</summary>
    public bool IsSnapshotMissing { get => this.catalog.Problem != null; }

    [ObservableProperty]
    public partial bool IsSnapshotIncomplete { get; private set; }

    [ObservableProperty]
    public partial bool IsOutdated { get; private set; }

    /// <summary>Whether the order's prices are frozen.</summary>
    public bool IsFrozen { get => this.Order.IsPriceFrozen; }

    /// <summary>The status actions valid from the current status.</summary>
    [ObservableProperty]
    public partial IReadOnlyList<StatusAction> StatusActions { get; private set; } = Array.Empty<StatusAction>();

    private readonly ObservableCollection<OrderItemRow> items = new();
    /// <summary>The order items.</summary>
    public ObservableCollection<OrderItemRow> Items { get => this.items; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(EditItemCommand), nameof(OpenInConstructorCommand), nameof(DuplicateItemCommand), nameof(MoveUpCommand), nameof(MoveDownCommand), nameof(DeleteItemCommand))]
    public partial OrderItemRow SelectedItem { get; set; }

    /// <summary>All totals lines.</summary>
    [ObservableProperty]
    public partial IReadOnlyList<TotalLine> Totals { get; private set; } = Array.Empty<TotalLine>();

    /// <summary>Whether some items could not be fully priced.</summary>
    [ObservableProperty]
    public partial bool HasIncompletePrices { get; private set; }

    [ObservableProperty]
    public partial bool HasUnpinned { get; private set; }

    [ObservableProperty]
    public partial bool ShowPinProfiles { get; private set; }

    /// <summary>Additional order lines.</summary>
    private readonly ObservableCollection<OrderExtraRow> extras = new();
    private string profileHint = string.Empty;
    private IReadOnlyList<OrderPayment> payments = Array.Empty<OrderPayment>();
    /// <summary>
    /// Used only until the constructor assigns the value it was given.
    /// </summary>
    private decimal advancePercent = 50m;
    private string pendingEditKey;
    private readonly ObservableCollection<PaymentRow> paymentRows = new();
    private string paymentAmountText = string.Empty;
    private string paymentNoteText = string.Empty;
    private string paymentError = string.Empty;
    private string saveError = string.Empty;

    // ─── Names the parts of this class call one another by ───────────────────

    private const string UnitSeparator = " ";
    private const string ListSeparator = Keys.ListSeparator;
    private const string LineSeparator = Keys.LineSeparator;
    private const string LineJoiner = "; ";
    private const string NoAmount = Keys.NoAmount;
    private const string PercentSuffix = "%";

    /// <summary>The advance percent as typed could not be read; null when it could.</summary>
    private string? _advancePercentError;

    /// <summary>Option lists and header fields from the order, without queuing a save of them.</summary>
    private void LoadOrderFields()
    {
        isLoading = true;
        try
        {
            RefreshOptions();
            LoadHeader();
        }
        finally
        {
            isLoading = false;
        }
    }

    /// <summary>Re-prices the order with the current catalog and saves it when a price changed.</summary>
    private async Task RecalculateCoreAsync()
    {
        if (pricingData.Reprice(Order))
            await SaveAsync(SelectedItem?.Item?.Position);
        else
            Refresh(SelectedItem?.Item?.Position);
    }

    /// <summary>One line per position whose materials get pinned, naming them.</summary>
    private string DescribePins(IEnumerable<PositionPins> pins) =>
        string.Join(LineSeparator, pins.Where(p => p.Pins.Count > 0).Select(PinSummaryLine));

    private async Task LoadCustomersAsync()
    {
        customers = (await services.Customers.ListAsync()).Select(c => new Option<int>(c.Customer.Id, c.Customer.Name)).ToList();
        OnPropertyChanged(nameof(Customers));
    }

    private void RestoreSelection(int? position) => Refresh(position);

    private void UpdateTotals() => Totals = TotalLines(Order.CalculateTotals(pricingData.Vat));

    /// <summary>Runs a change on the extra with the given id and saves the order.</summary>
    private async Task ApplyExtrasChangeAsync(Func<OrderExtra, OrderItem?, Task> action, int? extraId)
    {
        foreach (var (extra, owner) in ExtraIndex().Where(e => e.Extra.Id == extraId).ToList())
        {
            await action(extra, owner);
            await SaveAsync(SelectedItem?.Item?.Position);
        }
    }

    // Header edits are written back to the order; CommitTerms skips the values the view model sets
    // itself while loading.
    partial void OnDateChanged(DateTime? value) => CommitTerms();
    partial void OnSelectedCustomerChanged(Option<int> value) => CommitTerms();
    partial void OnSelectedCurrencyChanged(Option<Currency> value) => CommitTerms();
    partial void OnMarkupTextChanged(string value) => CommitTerms();
    partial void OnSelectedDiscountKindChanged(Option<DiscountKind> value) => CommitTerms();
    partial void OnDiscountTextChanged(string value) => CommitTerms();
    partial void OnNoteChanged(string value) => CommitTerms();
    partial void OnQuoteTermsChanged(string value) => CommitTerms();

    partial void OnAdvancePercentTextChanged(string? value)
    {
        if (isLoading)
            return;
        ChangeAdvancePercent();
        CommitTerms();
    }
}
