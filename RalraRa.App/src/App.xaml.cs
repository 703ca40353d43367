/*
 * Starts the application: it checks the activation period, builds a container of singleton
 * services, applies the saved language, initializes the database, shows the main window and offers
 * activation when the licence is not valid. Whether the database file existed is read before
 * initialization and handed to the ActivationAttempt factory, which first runs when the licence is
 * evaluated after initialization. Unhandled UI exceptions are split into blocked data writes,
 * which get their own message, and all others, which are logged and reported generically. The
 * container is disposed on exit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.App.ViewModels;
using RalraRa.App.ViewModels.Cutting;
using RalraRa.App.ViewModels.Catalog;
using RalraRa.App.ViewModels.Constructor;
using RalraRa.App.ViewModels.Orders;
using RalraRa.Data;
using RalraRa.Licensing;

namespace RalraRa.App;


public partial class App : Application
{
    /// <summary>
    /// Null until OnStartup builds it, and stays null if startup stops earlier, which is why later
    /// uses are null-conditional.
    /// </summary>
    private ServiceProvider? _services;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        DispatcherUnhandledException += OnUnhandledException;

        // A failed period check exits with code 1 before any service or window is created.
        if (!CheckActivationPeriod())
        {
            Shutdown(1);
            return;
        }

        // Готовность диска данных и БД проверяется один раз при старте.
        var databaseExisted = File.Exists(AppPaths.DatabaseFile);
        // databaseExisted is captured before Initialize runs, so the ActivationAttempt factory,
        // which first runs later at Evaluate, receives this earlier value.
        _services = BuildServices(databaseExisted).BuildServiceProvider();
        var dialogService = _services.GetRequiredService<IDialogService>();
        var settingsService = _services.GetRequiredService<ISettingsService>();
        // Set before any dialog is shown, so even the disk error below appears in the chosen
        // language.
        Loc.Instance.SetLanguage(settingsService.Current.Language);

        // Резервная копия — до любых изменений схемы, с ротацией.
        IReadOnlyList<string> ordersWithoutSnapshot;
        // Any failure except OutOfMemoryException is shown with the database path and exception
        // message, and the app ends with code 1. Out-of-memory is not caught here.
        try
        {
            ordersWithoutSnapshot = DatabaseInitializer.Initialize(AppPaths.DatabaseFile,
                AppPaths.BackupDirectory).OrdersWithoutSnapshot;
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            dialogService.ShowError(Loc.Instance.Format(Keys.DiskUnavailable,
                AppPaths.DatabaseFile, ex.Message));
            Shutdown(1);
            return;
        }

        // Evaluated once, after initialization; the result is used only after the window is shown.
        var licence = _services.GetRequiredService<ActivationAttempt>().Evaluate();
        var mainWindow = _services.GetRequiredService<MainWindow>();
        MainWindow = mainWindow;
        mainWindow.Show();
        // Orders without a snapshot are joined into one list, logged and shown, and startup
        // continues either way.
        if (ordersWithoutSnapshot.Count > 0)
        {
            var message = string.Join(Loc.ListSeparator, ordersWithoutSnapshot);
            ErrorLog.Write(new InvalidOperationException(Loc.Instance.Format(Keys.LegacyOrderWithoutSnapshot, message)));
            dialogService.ShowError(Loc.Instance.Format(Keys.LegacyOrderWithoutSnapshot, message));
        }

        // Предоставление возможности активации.
        if (!licence.IsValid())
        {
            var reason = _services.GetRequiredService<LicenceMessages>().ReasonMessage(licence);
            _services.GetRequiredService<ActivationService>().OfferActivation(
                reason + Environment.NewLine + Loc.Instance[Keys.ActivationOffer]);
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Disposes the singletons the container created.
        _services?.Dispose();
        base.OnExit(e);
    }

    private static ServiceCollection BuildServices(bool databaseExisted)
    {
        var services = new ServiceCollection();
        services.AddSingleton(Loc.Instance);
        services.AddSingleton<ISettingsService, JsonSettingsService>();
        services.AddSingleton<IDialogService, WpfDialogService>();
        services.AddSingleton(_ => new LicenceService(AppPaths.DataDirectory, MajorVersion));
        services.AddSingleton<ModuleLicences>();
        services.AddSingleton(provider => CreateActivationAttempt(provider, databaseExisted));
        services.AddSingleton<LicenceMessages>();
        services.AddSingleton<ActivationService>();
        services.AddSingleton<LicenceGate>();
        // Resolves to the same LicenceGate singleton, so both service types share one gate
        // instance.
        services.AddSingleton<IDataWriteGate>(provider => provider.GetRequiredService<LicenceGate>());
        services.AddRalraRaData(AppPaths.DatabaseFile);
        services.AddSingleton<CatalogServices>();
        services.AddSingleton<Navigator>();
        services.AddSingleton<PdfExportService>();
        services.AddSingleton<OrderServices>();
        services.AddSingleton<OrdersViewModel>();
        services.AddSingleton<CustomersViewModel>();
        services.AddSingleton<ConstructorViewModel>();
        services.AddSingleton<CatalogViewModel>();
        services.AddSingleton<CuttingServices>();
        services.AddSingleton<CuttingViewModel>();
        services.AddSingleton<SettingsViewModel>();
        services.AddSingleton<MainViewModel>();
        services.AddSingleton<MainWindow>();
        return services;
    }

    private void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        // Попытка изменения данных без активной лицензии отклоняется отдельно от прочих ошибок.
        var blocked = FindBlockedWrite(e.Exception);
        // A blocked write is shown with its own message, is not logged, and is marked handled.
        if (blocked is not null)
        {
            _services?.GetService<IDialogService>()?.ShowError(blocked.Message);
            e.Handled = true;
            return;
        }

        // Защитная сеть — сообщение без технических деталей, детали только в журнал.
        ErrorLog.Write(e.Exception);
        var message = Loc.Instance.Format(Keys.UnexpectedError, e.Exception.Message);
        // If the dialog service itself throws, that error is logged and a plain MessageBox shows
        // the same text.
        try
        {
            _services?.GetService<IDialogService>()?.ShowError(message);
        }
        catch (Exception dialogError)
        {
            ErrorLog.Write(dialogError);
            MessageBox.Show(message, Loc.Instance[Keys.ErrorTitle],
                MessageBoxButton.OK, MessageBoxImage.Error);
        }

        // Handled in every path, so the dispatcher does not end the application.
        e.Handled = true;
    }

    /// <summary>
    /// Walks the InnerException chain for the first DataWriteBlockedException. At a non-empty
    /// AggregateException it searches each inner exception recursively and returns the first match
    /// or null. Example: Aggregate{IOException, Aggregate{DataWriteBlockedException}} yields the
    /// nested blocked exception.
    /// </summary>
    private static DataWriteBlockedException? FindBlockedWrite(Exception exception)
    {
        for (Exception? current = exception; current is not null; current = current.InnerException)
        {
            if (current is DataWriteBlockedException blocked)
                return blocked;
            if (current is AggregateException aggregate && aggregate.InnerExceptions is { Count: > 0 } inner)
                return inner.Select(FindBlockedWrite).FirstOrDefault(b => b is not null);
        }

        return null;
    }
}
