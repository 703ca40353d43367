using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RalraRa.Data.Services;

namespace RalraRa.Data;

/// <summary>
/// Called by every composition root, so new data services belong here rather than in any single
/// host.
/// </summary>
public static class DataServiceCollectionExtensions
{
    /// <summary>
    /// Database file and every service that talks to it — every composition root calls
    /// exactly this, so none of them has to know which services exist.
    /// </summary>
    public static IServiceCollection AddRalraRaData(
        this IServiceCollection services, string databasePath)
    {
        // Context factory — the UI asks for a context per job instead of holding one.
        // The write gate is applied when the container provides one.
        services.AddDbContextFactory<RalraRaDbContext>((provider, options) =>
        {
            options.UseDatabase(databasePath);

            // GetService rather than GetRequiredService: hosts without a gate still get a context,
            // just without the guard.
            var gate = provider.GetService<IDataWriteGate>();
            if (gate is not null)
            {
                options.UseWriteGate(gate);
            }
        });

        // Singletons are safe to hold only because each job gets a fresh context from the factory.
        services.AddSingleton<CatalogImportService>();
        services.AddSingleton<CustomerService>();
        services.AddSingleton<OrderService>();
        services.AddSingleton<PaymentService>();
        services.AddSingleton<ProfitReportService>();
        services.AddSingleton<CuttingService>();
        services.AddSingleton<OrderSnapshotService>();
        return services;
    }
}
