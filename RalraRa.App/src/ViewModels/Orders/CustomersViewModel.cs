using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Data.Services;

namespace RalraRa.App.ViewModels.Orders;

using Icons = RalraRa.App.UI.Icons;
/// <summary>
/// The customer shelf: CRM search over the customer list, the customer card editor and the customer
/// lifecycle — add, edit, delete and starting a new order.
/// </summary>
public sealed partial class CustomersViewModel : PageViewModel
{
    private readonly ObservableCollection<CustomerRow> items = new();
    private readonly CustomerService customers;
    private readonly OrderService orders;
    private readonly IDialogService dialogs;
    private readonly Navigator navigator;
    private readonly LicenceGate gate;
    private readonly PaymentService payments;
    private readonly ICollectionView view;

    /// <summary>Creates the customer shelf page; search and editing start empty.</summary>
    public CustomersViewModel(Loc loc, CustomerService customers, OrderService orders, PaymentService payments,
        IDialogService dialogs, Navigator navigator, LicenceGate gate)
        : base(loc)
    {
        this.customers = customers;
        this.payments = payments;
        this.gate = gate;
        this.orders = orders;
        this.dialogs = dialogs;
        this.navigator = navigator;

        view = CollectionViewSource.GetDefaultView(items);
        view.Filter = Matches;
    }

    public override string TitleKey => Keys.NavCustomers;

    public override string IconGlyph => Icons.Customers;

    /// <summary>The filtered, live customer list bound to the page grid.</summary>
    public ICollectionView View => view;

    /// <summary>The placeholder of the customer search box.</summary>
    public string SearchPlaceholder => Loc[Keys.SearchPlaceholder];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(EditCommand))]
    [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    [NotifyCanExecuteChangedFor(nameof(NewOrderCommand))]
    private CustomerRow? selectedItem;

    /// <summary>The live filter over the customer shelf, matched case-insensitively in the current
    /// culture.</summary>
    [ObservableProperty]
    private string searchText = string.Empty;

    protected override void OnLanguageChanged()
    {
        OnPropertyChanged(nameof(SearchPlaceholder));
    }

    /// <inheritdoc />
    public override async Task ActivateAsync()
    {
        // Captured before the reload because clearing the list drops the selection; it is restored
        // by id, since every row is rebuilt as a new instance.
        int? selectedId = SelectedItem?.Customer.Id;
        IReadOnlyList<CustomerSummary> all = await customers.ListAsync();

        /* The last payments of every customer in one query, so the balance column needs no per-customer
           round trip; customers without the group hold no payment history. */
        IReadOnlyDictionary<int, IReadOnlyList<CustomerBalance>> balances = await payments.CustomerBalancesAsync();

        items.Clear();
        foreach (CustomerSummary summary in all)
        {
            // A customer with no payment group gets an empty history, so the balance text and the
            // negative flag still have a list to read.
            IReadOnlyList<CustomerBalance> history = balances.GetValueOrDefault(summary.Customer.Id) ??
                                                     Array.Empty<CustomerBalance>();
            // The row is flagged when any one of its balances is below zero, even if the others
            // are positive.
            items.Add(new CustomerRow(summary, CustomerBalanceText.Of(Loc, history),
                history.Any(static b => b.Balance < 0)));
        }

        // When the previously selected customer is no longer listed, or nothing was selected, the
        // selection becomes null.
        SelectedItem = items.FirstOrDefault(row => row.Customer.Id == selectedId);
    }

    /// <summary>
    /// Shows the customer card editor. Returns the saved id, or <c>null</c> when the user dismissed
    /// the dialog without saving.
    /// </summary>
    public static int? EditCustomer(Loc loc, IDialogService dialogs, CustomerService service, Customer? existing,
        string? balanceText = null)
    {
        var editor = new CustomerEditorViewModel(loc, existing) { BalanceText = balanceText ?? string.Empty };
        int? savedId = null;

        editor.SetSaveHandler(async () =>
        {
            Customer customer = editor.ToCustomer();
            // Set from the card being edited, or 0 when adding a customer.
            customer.Id = existing?.Id ?? 0;
            savedId = await service.SaveAsync(customer);
            return true;
        });

        // A saved id is returned only when the dialog reports success; otherwise the result is
        // null.
        return dialogs.ShowEditor(editor) ? savedId : null;
    }

    [RelayCommand]
    private async Task AddAsync()
    {
        if (!gate.EnsureCanEdit())
        {
            return; // licence lapsed or unlicensed — creating customers is a write operation
        }

        int? savedId = EditCustomer(Loc, dialogs, customers, null);
        if (savedId is int id)
        {
            await ActivateAsync();
            // The reload restores the old selection, so the new customer is selected afterwards.
            SelectedItem = items.FirstOrDefault(row => row.Customer.Id == id);
        }
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task EditAsync()
    {
        CustomerRow? row = SelectedItem;
        if (row is null)
        {
            return;
        }

        int? savedId = EditCustomer(Loc, dialogs, customers, row.Customer, row.BalanceDetail);
        if (savedId is not null)
        {
            await ActivateAsync();
        }
    }

    /// <summary>Deletes the selected customer after confirmation; when the service refuses, the
    /// customer's order count is reported instead.</summary>
    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task DeleteAsync()
    {
        if (!gate.EnsureCanEdit())
        {
            return;
        }

        CustomerRow? row = SelectedItem;
        if (row is null)
        {
            return;
        }

        // Nothing is deleted unless the user confirms.
        if (!dialogs.Confirm(Loc.Format(Keys.ConfirmDeleteCustomer, row.Customer.Name)))
        {
            return;
        }

        bool removed = await customers.DeleteAsync(row.Customer.Id);
        if (!removed)
        {
            // The order count comes from the row as of the last reload.
            dialogs.ShowError(Loc.Format(Keys.CustomerHasOrders, row.Customer.Name, row.OrderCount));
            return;
        }

        // Cleared first so the reload does not try to restore the deleted customer.
        SelectedItem = null;
        await ActivateAsync();
    }

    /// <summary>Starts a new order for the selected customer and opens it in the order workspace.</summary>
    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task NewOrderAsync()
    {
        if (!gate.EnsureCanEdit())
        {
            return;
        }

        CustomerRow? row = SelectedItem;
        if (row is null)
        {
            return;
        }

        Order order = await orders.CreateAsync(row.Customer.Id);
        await navigator.OpenOrderAsync(order.Id);
    }

    private bool HasSelection() => SelectedItem is not null;

    /// <summary>
    /// The query is trimmed here, so a search of only spaces shows every customer.
    /// </summary>
    private bool Matches(object? item) =>
        item is CustomerRow row && Matches(row.Customer, SearchText.Trim());

    /// <summary>
    /// An empty query matches every customer; otherwise any one field containing it is enough.
    /// </summary>
    private static bool Matches(Customer customer, string query) =>
        query.Length == 0 ||
        Matches(customer.Name, query) || Matches(customer.Phone, query) ||
        Matches(customer.Email, query) || Matches(customer.TaxId, query) || Matches(customer.Address, query);

    /// <summary>
    /// A null field never matches.
    /// </summary>
    private static bool Matches(string? text, string query) =>
        text?.Contains(query, StringComparison.CurrentCultureIgnoreCase) == true;

    /// <summary>
    /// The filter reads SearchText on each pass, so the view must refresh after every change.
    /// </summary>
    partial void OnSearchTextChanged(string value) => view.Refresh();
}
