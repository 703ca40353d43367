using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Orders;
using RalraRa.Data.Services;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>
/// Each order choice shows its number together with the customer and the
/// status, which is what tells the orders apart.
/// </summary>
public sealed partial class AddToOrderEditorViewModel : CustomerChoiceEditorViewModel
{
    private readonly IReadOnlyList<Option<int>> _orders;
    private readonly IReadOnlyList<OrderSummary> _summaries;
    private readonly OrderService _orderService;
    private readonly Func<int, string, int, Task> _addItem;

    /// <summary>
    /// Offers the editable <paramref name="orders"/> and a new order for one of the customers;
    /// <paramref name="addItem"/> puts the position (order id, name, quantity) into the chosen order.
    /// </summary>
    public AddToOrderEditorViewModel(Loc loc, IDialogService dialogs, CustomerService customerService,
        IReadOnlyList<CustomerSummary> customers, IReadOnlyList<OrderSummary> orders, string defaultName,
        OrderService orderService, Func<int, string, int, Task> addItem)
        : base(loc, dialogs, customerService, customers)
    {
        _summaries = orders;
        _orderService = orderService;
        _addItem = addItem;
        _orders = orders.Select(o => new Option<int>(o.Id,
            $"{o.Number} — {o.CustomerName} — {loc.EnumText(o.Status)}")).ToList();
        // Without an order to add to, only a new order is possible.
        ToNewOrder = _orders.Count == 0;
        SelectedOrder = _orders.FirstOrDefault()!;
        Name = defaultName;
        Quantity = "1";
        EndInitialization();
    }

    /// <summary>
    /// Creates the order when a new one is chosen, then adds the position to it. Returns the
    /// order's id and its customer's name.
    /// </summary>
    public async Task<(int? OrderId, string? Customer)> SaveAsync()
    {
        int orderId;
        string? customer;
        if (ToNewOrder)
        {
            var order = await _orderService.CreateAsync(SelectedCustomer.Value);
            orderId = order.Id;
            customer = SelectedCustomer.Display;
        }
        else
        {
            orderId = SelectedOrder.Value;
            customer = _summaries.FirstOrDefault(o => o.Id == orderId)?.CustomerName;
        }

        await _addItem(orderId, Name!.Trim(), QuantityValue);
        return (orderId, customer);
    }

    public IReadOnlyList<Option<int>> Orders => _orders;
    /// <summary>
    /// With no orders, only the new-order choice has anything to pick.
    /// </summary>
    public bool HasOrders => _orders.Count > 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ToExistingOrder))]
    public partial bool ToNewOrder { get; set; }

    /// <summary>
    /// This is the inverse of ToNewOrder, so two radio buttons can bind to one flag. Changes to
    /// ToNewOrder also raise a change for this property.
    /// </summary>
    public bool ToExistingOrder
    {
        get => !ToNewOrder;
        set => ToNewOrder = !value;
    }

    [ObservableProperty]
    public partial Option<int> SelectedOrder { get; set; }

    [ObservableProperty]
    public partial string? Name { get; set; }

    [ObservableProperty]
    public partial string? Quantity { get; set; }

    protected override string AddTitleKey => Keys.OrderItem_Header;
    protected override string EditTitleKey => Keys.OrderItem_Header;

    /// <summary>The parsed quantity for the caller, or 1 when it cannot be read.</summary>
    public int QuantityValue => OrderItemEditorViewModel.ParseQuantity(Quantity) ?? 1;

    protected override void Validate(ErrorCollector errors)
    {
        // Only the target that was picked is required. A customer is needed for a new order, and
        // an order for an existing one.
        if (ToNewOrder)
        {
            errors.NotNull(nameof(SelectedCustomer), SelectedCustomer);
        }
        else
        {
            errors.NotNull(nameof(SelectedOrder), SelectedOrder);
        }

        errors.Required(nameof(Name), Name, OrderItem.NameMaxLength);
        // This uses the same quantity rules as the item editor, so both dialogs accept the same
        // values.
        OrderItemEditorViewModel.ValidateQuantity(errors, nameof(Quantity), Quantity);
    }
}
