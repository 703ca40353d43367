/*
 * Drives the orders page: it loads order summaries into an observable row list, shows them through
 * a filtered collection view, and switches the page between that list, one order's detail and one
 * of two reports. The status, debt-only and search-text filters all feed one predicate, and each
 * change to any of them refreshes the view and recomputes per-currency totals of the visible rows.
 * The new, copy and delete commands pass the edit gate before touching data, then open the
 * resulting order or reload the list. Activation opens a queued order id, or else reloads whatever
 * is currently shown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App.Localization;
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Core.Pricing;
using RalraRa.Core.Snapshots;
using RalraRa.Data.Services;
using RalraRa.Reports.Orders;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace RalraRa.App.ViewModels.Orders
{
    public sealed partial class OrdersViewModel : PageViewModel
    {
        private readonly OrderServices _services;
        private readonly ObservableCollection<OrderRow> _rows = new();
        /// <summary>
        /// Default view of _rows, so any binding to the same collection sees the same filter and
        /// the same sort state.
        /// </summary>
        private readonly ICollectionView _view;
        /// <summary>
        /// Set by RequestOpen and consumed once by the next ActivateAsync.
        /// </summary>
        private int? _pendingOrderId;

        public OrdersViewModel(OrderServices services) : base(services.Loc)
        {
            _services = services;
            _view = CollectionViewSource.GetDefaultView(_rows);
            // The filter and _view must exist before BuildStatusFilters, because setting
            // SelectedStatusFilter there runs UpdateTotals, which refreshes this view.
            View.Filter = FilterItem;
            BuildStatusFilters();
        }

        public override string TitleKey => "Menu_Orders";

        public override string IconGlyph => "🧾";

        public ICollectionView View => _view;

        public string SearchPlaceholder => Loc["Orders_SearchPlaceholder"];

        [ObservableProperty]
        public partial string SearchText { get; set; } = string.Empty;

        [ObservableProperty]
        public partial IReadOnlyList<Option<OrderStatus?>> StatusFilters { get; private set; } = [];

        [ObservableProperty]
        public partial Option<OrderStatus?>? SelectedStatusFilter { get; set; }

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(OpenCommand), nameof(CopyCommand), nameof(DeleteCommand))]
        public partial OrderRow? SelectedRow { get; set; }

        [ObservableProperty]
        public partial string FilteredTotalText { get; private set; } = string.Empty;

        [ObservableProperty]
        public partial string FilteredDebtText { get; private set; } = string.Empty;

        [ObservableProperty]
        public partial bool OnlyWithDebt { get; set; }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsListVisible))]
        public partial OrderDetailViewModel? Detail { get; private set; }

        /// <summary>
        /// The list is shown only while neither a detail nor a report is open; both properties
        /// raise change notifications for this one.
        /// </summary>
        public bool IsListVisible => Detail == null && Report == null;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsListVisible))]
        public partial ObservableObject? Report { get; private set; }

        [RelayCommand]
        private async Task OpenPaymentReportAsync()
        {
            // The report is loaded before it is assigned, so the page switches only once its data
            // is in.
            var viewModel = new PaymentReportViewModel(_services, this);
            await viewModel.LoadAsync();
            Report = viewModel;
        }

        [RelayCommand]
        private async Task OpenProfitReportAsync()
        {
            var viewModel = new ProfitReportViewModel(_services, this);
            await viewModel.LoadAsync();
            Report = viewModel;
        }

        [RelayCommand]
        private async Task NewAsync()
        {
            if (!_services.Gate.EnsureCanEdit())
            {
                return;
            }
            var customers = await _services.Customers.ListAsync();
            var viewModel = new NewOrderEditorViewModel(Loc, _services.Dialogs, _services.Customers, customers);
            // Set only by the save handler below, so it stays null when the editor closes without
            // saving.
            Order? created = null;
            viewModel.SetSaveHandler(async () =>
            {
                created = await _services.Orders.CreateAsync(viewModel.SelectedCustomer!.Value, viewModel.SelectedCurrency!.Value);
                return true;
            });
            // Opens the new order only when the editor reports success and the handler actually
            // produced an order.
            if (_services.Dialogs.ShowEditor(viewModel) && created != null)
            {
                await OpenOrderAsync(created.Id);
            }
        }

        [RelayCommand(CanExecute = nameof(HasSelection))]
        private Task OpenAsync()
        {
            var selected = SelectedRow;
            // Rechecks the selection, since it can be cleared between the CanExecute check and
            // execution.
            return selected == null ? Task.CompletedTask : OpenOrderAsync(selected.Summary.Id);
        }

        [RelayCommand(CanExecute = nameof(HasSelection))]
        private async Task CopyAsync()
        {
            if (!_services.Gate.EnsureCanEdit())
            {
                return;
            }
            var selected = SelectedRow;
            if (selected == null)
            {
                return;
            }
            // The comparison is taken on the source order before the copy exists, and its changes
            // are reported only after the copy is opened.
            var changes = await _services.Snapshots.CompareWithCurrentAsync(selected.Summary.Id);
            var copyId = await _services.Orders.CopyAsync(selected.Summary.Id);
            await OpenOrderAsync(copyId);
            // The manual-values notice appears only if the open detail really is the copy; if
            // loading failed, OpenOrderAsync has already closed the detail and Detail is null.
            if (Detail?.Order is { HasManualValues: true } copy && copy.Id == copyId)
            {
                _services.Dialogs.ShowInfo(Loc.Format("Order_CopyManualValues", selected.Summary.Number));
            }
            if (changes.Count > 0)
            {
                _services.Dialogs.ShowInfo(Loc.Format("Order_CopyChanges", selected.Summary.Number, CalculationChangeText.List(changes, Loc.Culture)));
            }
        }

        [RelayCommand(CanExecute = nameof(HasSelection))]
        private async Task DeleteAsync()
        {
            if (!_services.Gate.EnsureCanEdit())
            {
                return;
            }
            var selected = SelectedRow;
            if (selected == null)
            {
                return;
            }
            // Status rules and the payment count are checked before asking for confirmation; the
            // list reloads only if the user confirms and DeleteAsync reports success.
            if (!OrderStatusRules.CanDelete(selected.Summary.Status))
            {
                _services.Dialogs.ShowError(Loc["Orders_DeleteNotAllowed"]);
                return;
            }
            if (selected.Summary.PaymentCount > 0)
            {
                _services.Dialogs.ShowError(Loc.Format("Orders_DeleteHasPayments", selected.Summary.Number));
                return;
            }
            if (_services.Dialogs.Confirm(Loc.Format("Confirm_Delete", selected.Summary.Number))
                && await _services.Orders.DeleteAsync(selected.Summary.Id))
            {
                // Clearing first leaves ReloadListAsync no deleted id to try to reselect.
                SelectedRow = null;
                await ReloadListAsync();
            }
        }

        private bool HasSelection()
        {
            return SelectedRow != null;
        }

        public void RequestOpen(int orderId) => _pendingOrderId = orderId;

        /// <summary>
        /// Precedence: a queued order id, then the open detail, then the open report, and only then
        /// the list.
        /// </summary>
        public override async Task ActivateAsync()
        {
            var requested = _pendingOrderId;
            if (requested.HasValue)
            {
                // Cleared before awaiting, so a later activation does not reopen the same order.
                _pendingOrderId = null;
                await OpenOrderAsync(requested.Value);
            }
            else if (Detail != null)
            {
                await Detail.ReloadAsync();
            }
            else if (Report is PaymentReportViewModel payments)
            {
                await payments.LoadAsync();
            }
            else if (Report is ProfitReportViewModel profit)
            {
                await profit.LoadAsync();
            }
            else
            {
                await ReloadListAsync();
            }
        }

        public async Task CloseDetailAsync()
        {
            Detail = null;
            await ReloadListAsync();
        }

        public async Task CloseReportAsync()
        {
            Report = null;
            await ReloadListAsync();
        }

        protected override void OnLanguageChanged()
        {
            BuildStatusFilters();
            OnPropertyChanged(nameof(SearchPlaceholder));
            // Not awaited; the rows are rebuilt so dates, status names and money texts use the new
            // culture.
            _ = ReloadListAsync();
            Detail?.OnLanguageChanged();
        }

        private void BuildStatusFilters()
        {
            // Remembers the chosen status so the same choice survives rebuilding the labels.
            var previous = SelectedStatusFilter?.Value;
            StatusFilters =
            [
                new Option<OrderStatus?>(null, Loc["Orders_AllStatuses"]),
                .. Enum.GetValues<OrderStatus>().Select(status => new Option<OrderStatus?>(status, Loc.EnumText(status)))
            ];
            // A match always exists: previous is null, which picks the all-statuses option, or an
            // enum value, which is in the list. For example, a previous value of Paid selects the
            // new Paid option with its translated label.
            SelectedStatusFilter = StatusFilters.First(option => option.Value == previous);
        }

        private async Task ReloadListAsync()
        {
            // Rows are recreated, so the selection is restored by id; if that order is gone,
            // FirstOrDefault leaves SelectedRow null.
            var selectedId = SelectedRow?.Summary.Id;
            var summaries = await _services.Orders.ListAsync();
            _rows.Clear();
            foreach (var summary in summaries)
            {
                var balance = summary.Balance;
                // PaidText stays empty when there are no payments, RemainingText when the order is
                // unpaid, and the unpinned note is null when the count is zero.
                _rows.Add(new OrderRow(summary, summary.Date.ToString("dd.MM.yyyy", Loc.Culture), Loc.EnumText(summary.Status),
                    OrderFormat.Money(Loc, summary.Total, summary.Currency), summary.UnpinnedCount == 0 ? null : Loc.Format("Orders_Unpinned", summary.UnpinnedCount))
                {
                    PaidText = summary.PaymentCount == 0 ? string.Empty : OrderFormat.Money(Loc, balance.Paid, summary.Currency),
                    RemainingText = balance.State == PaymentState.Unpaid ? string.Empty : OrderFormat.Money(Loc, balance.Remaining, summary.Currency)
                });
            }
            SelectedRow = _rows.FirstOrDefault(row => row.Summary.Id == selectedId);
            UpdateTotals();
            // Indexes rows by id so each snapshot notice maps to its row in one lookup; notices
            // for orders not in the list are ignored.
            var rowsById = _rows.ToDictionary(row => row.Summary.Id);
            foreach (var notice in await _services.Snapshots.FindNoticesAsync())
            {
                if (rowsById.TryGetValue(notice.OrderId, out var row))
                {
                    row.Snapshot = notice.State;
                }
            }
        }

        private async Task OpenOrderAsync(int orderId)
        {
            // A null result means the order could not be loaded, so the page falls back to a
            // freshly reloaded list.
            var viewModel = await OrderDetailViewModel.LoadAsync(_services, this, orderId);
            if (viewModel == null)
            {
                await CloseDetailAsync();
                return;
            }
            // The report is cleared so the detail takes over the page.
            Report = null;
            Detail = viewModel;
        }

        private bool FilterItem(object item)
        {
            return item is OrderRow row && Matches(row);
        }

        private bool Matches(OrderRow row)
        {
            // A null status value is the all-statuses option and filters nothing.
            if (SelectedStatusFilter?.Value is { } status && row.Summary.Status != status)
            {
                return false;
            }
            if (OnlyWithDebt && !row.IsDebt)
            {
                return false;
            }
            // The trimmed search text matches everything when empty; order numbers are compared
            // ordinally and customer names with culture rules, both ignoring case.
            var search = SearchText.Trim();
            return search.Length == 0
                || row.Summary.Number.Contains(search, StringComparison.OrdinalIgnoreCase)
                || row.Summary.CustomerName.Contains(search, StringComparison.CurrentCultureIgnoreCase);
        }

        private void UpdateTotals()
        {
            // Refresh reapplies the filter, so the totals below count only the rows that are
            // visible.
            View.Refresh();
            var filtered = View.Cast<OrderRow>().Select(row => row.Summary).ToList();
            // Sums are grouped per currency and sorted by currency key; for example, visible
            // orders of 100 and 50 in one currency and 20 in another give a count of 3 with the
            // amounts 150 and 20 joined by commas.
            FilteredTotalText = filtered.Count == 0 ? string.Empty
                : Loc.Format("Orders_FilteredTotal", filtered.Count, string.Join(", ", filtered.GroupBy(s => s.Currency).OrderBy(g => g.Key).Select(FormatTotal)));
            // Only debt rows count here, and FormatDebt sums their remaining balances rather than
            // their totals.
            var debts = View.Cast<OrderRow>().Where(row => row.IsDebt).Select(row => row.Summary).ToList();
            FilteredDebtText = debts.Count == 0 ? string.Empty
                : Loc.Format("Orders_FilteredDebt", debts.Count, string.Join(", ", debts.GroupBy(s => s.Currency).OrderBy(g => g.Key).Select(FormatDebt)));
        }

        private string FormatTotal(IGrouping<Currency, OrderSummary> group)
        {
            return OrderFormat.Money(Loc, group.Sum(s => s.Total), group.Key);
        }

        private string FormatDebt(IGrouping<Currency, OrderSummary> group)
        {
            return OrderFormat.Money(Loc, group.Sum(s => s.Balance.Remaining), group.Key);
        }

        /// <summary>
        /// Each filter input recomputes the view and the totals at once.
        /// </summary>
        partial void OnSearchTextChanged(string value)
        {
            UpdateTotals();
        }

        partial void OnSelectedStatusFilterChanged(Option<OrderStatus?>? value)
        {
            UpdateTotals();
        }

        partial void OnOnlyWithDebtChanged(bool value)
        {
            UpdateTotals();
        }
    }
}
