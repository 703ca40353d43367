/*
 * Entity Framework Core context for the catalog, customers, orders with their snapshots and
 * payments, and cutting runs and offcuts. Table mapping is not written here: it is gathered from
 * the configuration classes in this assembly. A convention stores every enum property as its name
 * in text form.
 */
using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Catalog;
using RalraRa.Core.Orders;
using RalraRa.Core.Cutting;
using RalraRa.Core.Payments;
using RalraRa.Core.Snapshots;

namespace RalraRa.Data;

public class RalraRaDbContext : DbContext
{
    /// <summary>
    /// The caller supplies the provider and connection through the options, so the same context can
    /// serve production and tests.
    /// </summary>
    public RalraRaDbContext(DbContextOptions<RalraRaDbContext> options) : base(options) { }

    /// <summary>
    /// Each property returns the context's set for that type via Set, so queries from any of them
    /// share one change tracker.
    /// </summary>
    public DbSet<ProfileSystem> ProfileSystems => Set<ProfileSystem>();
    public DbSet<Profile> Profiles => Set<Profile>();
    public DbSet<ProfileRule> ProfileRules => Set<ProfileRule>();
    public DbSet<GlazingRule> GlazingRules => Set<GlazingRule>();
    public DbSet<ProfileColorPrice> ProfileColorPrices => Set<ProfileColorPrice>();
    public DbSet<Reinforcement> Reinforcements => Set<Reinforcement>();
    public DbSet<Glass> Glass => Set<Glass>();
    public DbSet<Hardware> Hardware => Set<Hardware>();
    public DbSet<Color> Colors => Set<Color>();
    public DbSet<CurrencyRate> CurrencyRates => Set<CurrencyRate>();
    public DbSet<CompanySettings> CompanySettings => Set<CompanySettings>();
    public DbSet<Customer> Customers => Set<Customer>();
    public DbSet<Order> Orders => Set<Order>();
    public DbSet<OrderItem> OrderItems => Set<OrderItem>();
    public DbSet<Extra> Extras => Set<Extra>();
    public DbSet<OrderExtra> OrderExtras => Set<OrderExtra>();
    public DbSet<OrderSnapshot> OrderSnapshots => Set<OrderSnapshot>();
    public DbSet<OrderPayment> OrderPayments => Set<OrderPayment>();
    public DbSet<Offcut> Offcuts => Set<Offcut>();
    public DbSet<CuttingRun> CuttingRuns => Set<CuttingRun>();
    public DbSet<CuttingRunOrder> CuttingRunOrders => Set<CuttingRunOrder>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Only IEntityTypeConfiguration classes in this context's assembly are applied.
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(RalraRaDbContext).Assembly);
    }

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        // Enum values are stored by member name, limited to 32 characters, so renaming a member
        // orphans rows that already hold the old name.
        configurationBuilder.Properties<Enum>()
            .HaveConversion<string>()
            .HaveMaxLength(32);
    }
}
