/*
 * Holds the fixed list of pages and the selected one, and activates a page whenever it becomes
 * selected. If that activation fails with a database error or an invalid-operation error, it shows
 * an error dialog. The constructor gives the navigator two callbacks: each one first passes its
 * request to the orders or constructor page, then shows that page. Language and licence change
 * events make the licence status line and the title raise change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.App.ViewModels.Catalog;
using RalraRa.App.ViewModels.Constructor;
using RalraRa.App.ViewModels.Cutting;
using RalraRa.App.ViewModels.Orders;
using RalraRa.Licensing;

namespace RalraRa.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject
{
    private readonly Loc loc;
    private readonly LicenceService licence;
    private readonly IDialogService dialogs;
    private readonly LicenceMessages messages;
    private readonly ActivationService activation;
    private readonly IReadOnlyList<PageViewModel> pages;

    [ObservableProperty]
    private PageViewModel selectedPage;

    public MainViewModel(
        Loc loc,
        LicenceService licence,
        IDialogService dialogs,
        LicenceMessages messages,
        ActivationService activation,
        Navigator navigator,
        OrdersViewModel orders,
        CustomersViewModel customers,
        ConstructorViewModel constructor,
        CatalogViewModel catalog,
        CuttingViewModel cutting,
        SettingsViewModel settings)
    {
        this.loc = loc;
        this.licence = licence;
        this.dialogs = dialogs;
        pages =
        [
            orders, customers, constructor, catalog, cutting, settings
        ];
        // Setting the property runs OnSelectedPageChanged, so the orders page is activated during
        // construction; loc and dialogs are assigned above because a failed activation uses them.
        SelectedPage = orders;
        this.messages = messages;
        this.activation = activation;
        this.loc.LanguageChanged += OnLanguageChanged;
        this.licence.Changed += OnLicenceChanged;
        navigator.OpenOrder = Open;
        navigator.EditOrderItem = EditOrderItemAsync;

        Task Open(int id)
        {
            orders.RequestOpen(id);
            return ShowPageAsync(orders);
        }

        Task EditOrderItemAsync(OrderItemEditRequest request)
        {
            constructor.BeginOrderItemEdit(request);
            return ShowPageAsync(constructor);
        }
    }

    private Task ShowPageAsync(PageViewModel page)
    {
        // When the page is already selected, assigning it again raises no change, so activation is
        // called directly and still runs after the request was passed to the page.
        if (ReferenceEquals(SelectedPage, page))
            return ActivateAsync(page);
        SelectedPage = page;
        // Here activation is started from OnSelectedPageChanged and not awaited, so the returned
        // task is already complete.
        return Task.CompletedTask;
    }

    public IReadOnlyList<PageViewModel> Pages => pages;

    partial void OnSelectedPageChanged(PageViewModel value)
    {
        if (value is not null)
            ActivateAsync(value);
    }

    private async Task ActivateAsync(PageViewModel value)
    {
        try
        {
            // Only the three exception types filtered below become an error dialog carrying the
            // exception message; any other exception faults the returned task.
            await value.ActivateAsync();
        }
        catch (Exception ex) when (ex is Microsoft.EntityFrameworkCore.DbUpdateException
            or Microsoft.Data.Sqlite.SqliteException or InvalidOperationException)
        {
            dialogs.ShowError(loc.Format("Error_LoadFailed", ex.Message));
        }
    }

    public string LicenceText => messages.StatusLine(licence.Current);

    [RelayCommand]
    private void Activate() => activation.ShowActivation();

    [RelayCommand]
    private void ShowAbout() => activation.ShowAbout();

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(LicenceText));
        OnPropertyChanged("Title");
    }

    /// <summary>
    /// Notifications are posted to the WPF dispatcher instead of being raised directly; if
    /// Application.Current is null, nothing is raised.
    /// </summary>
    private void OnLicenceChanged(object? sender, EventArgs e)
        => System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
        {
            OnPropertyChanged(nameof(LicenceText));
            OnPropertyChanged("Title");
        }));
}
