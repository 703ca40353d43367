/*
 * Supplies the view-model layer for order editing: a display row for an order extra line, a base
 * editor that keeps a list of customer options, and a new-order editor that adds a currency
 * choice. The base editor turns customer summaries into id-and-label options and can open the
 * customer editor, reload the list and select the newly created customer. The new-order editor
 * picks its starting currency, then ends initialization.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Orders;
using RalraRa.Core.Pricing;
using RalraRa.Data.Services;

namespace RalraRa.App.ViewModels.Orders;

public sealed record OrderExtraRow(
    OrderExtra Line, OrderItem Item, string OwnerText, string QuantityText, string PriceText,
    string TotalText, ProfitText Profit, string? Hint)
{
    /// <summary>
    /// A row counts as incomplete whenever its extra line has not been calculated, so the flag
    /// follows the line's own state.
    /// </summary>
    public bool IsIncomplete => !Line.IsCalculated;
    public bool HasHint => Hint is not null;
}

public abstract partial class CustomerChoiceEditorViewModel : EditorViewModel
{
    private readonly IDialogService dialogs;
    private readonly CustomerService service;

    protected CustomerChoiceEditorViewModel(
        Loc loc, IDialogService dialogs, CustomerService service, IReadOnlyList<CustomerSummary> customers)
        : base(loc, true)
    {
        this.dialogs = dialogs;
        this.service = service;
        Customers = ToOptions(customers);
    }

    [ObservableProperty] public partial IReadOnlyList<Option<int>> Customers { get; private set; }
    [ObservableProperty] public partial Option<int> SelectedCustomer { get; set; }

    [RelayCommand]
    private async Task AddCustomerAsync()
    {
        var id = CustomersViewModel.EditCustomer(Loc, dialogs, service, null);
        // A null id leaves both the option list and the current selection unchanged.
        if (id is null) return;
        // The list is fetched again so the new customer appears among the options before it is
        // selected.
        var customers = await service.ListAsync();
        Customers = ToOptions(customers);
        // The option is matched by customer id; if none matches, the selection becomes null.
        SelectedCustomer = Customers.FirstOrDefault(o => o.Value == id.Value);
    }

    /// <summary>
    /// The label is the name alone when the phone is null or empty, otherwise the name and phone
    /// joined by " — ".
    /// </summary>
    private static List<Option<int>> ToOptions(IEnumerable<CustomerSummary> customers) =>
        customers.Select(c => new Option<int>(c.Customer.Id,
            string.IsNullOrEmpty(c.Customer.Phone) ? c.Customer.Name : c.Customer.Name + " — " + c.Customer.Phone)).ToList();
}

public sealed partial class NewOrderEditorViewModel : CustomerChoiceEditorViewModel
{
    public NewOrderEditorViewModel(
        Loc loc, IDialogService dialogs, CustomerService service, IReadOnlyList<CustomerSummary> customers,
        Currency? currency = null) : base(loc, dialogs, service, customers)
    {
        Currencies = loc.EnumOptions<Currency>();
        // If no currency is passed or none of the options matches it, the first enum option is
        // used.
        SelectedCurrency = Currencies.FirstOrDefault(o => o.Value == currency) ?? Currencies[0];
        EndInitialization();
    }

    public IReadOnlyList<Option<Currency>> Currencies { get; }
    [ObservableProperty] public partial Option<Currency> SelectedCurrency { get; set; }

    protected override string AddTitleKey => Keys.ModNewOrder;
    protected override string EditTitleKey => Keys.ModNewOrder;

    /// <summary>
    /// Only the customer is checked, because the constructor always gives the currency a value.
    /// </summary>
    protected override void Validate(ErrorCollector errors) =>
        errors.NotNull(nameof(SelectedCustomer), SelectedCustomer);
}
