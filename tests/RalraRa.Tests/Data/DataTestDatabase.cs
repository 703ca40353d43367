using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;
using RalraRa.Data;

namespace RalraRa.Tests.Data;

/// <summary>A database file in a temporary folder, started as the program starts it, and the
/// data services joined as the program joins them.</summary>
public sealed class DataTestDatabase : IDisposable
{
    public static readonly DateTime Start = new(2025, 3, 10, 9, 0, 0, DateTimeKind.Local);

    private readonly string _folder = Path.Combine(Path.GetTempPath(), "ralrara-" + Guid.NewGuid().ToString("N"));
    private readonly ServiceProvider _services;

    public DataTestDatabase(bool initialize = true, IDataWriteGate? gate = null)
    {
        Directory.CreateDirectory(_folder);
        DatabasePath = Path.Combine(_folder, "data", "ralrara.db");
        if (initialize) Result = DatabaseInitializer.Initialize(DatabasePath, BackupDirectory, Start);
        var services = new ServiceCollection();
        if (gate is not null) services.AddSingleton(gate);
        _services = services.AddRalraRaData(DatabasePath).BuildServiceProvider();
    }

    public string DatabasePath { get; }
    public string BackupDirectory => Path.Combine(_folder, "backups");
    public DatabaseInitResult? Result { get; }

    public T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    public IDbContextFactory<RalraRaDbContext> Db => Get<IDbContextFactory<RalraRaDbContext>>();

    /// <summary>A context outside the container, without any gate.</summary>
    public RalraRaDbContext Open() => new(DatabaseInitializer.CreateOptions(DatabasePath));

    /// <summary>A demo-catalog window of the given template, as the constructor hands it to an order.</summary>
    public static OrderItem Window(ConstructionTemplate template = ConstructionTemplate.SingleSashWindow, int quantity = 1,
        string colorCode = "RAL 9016")
    {
        var construction = ConstructionTemplates.Create(template, "DEMO-PVC70", colorCode, "G-4-16-4");
        var item = new OrderItem { Name = template.ToString(), Quantity = quantity };
        item.SetConstruction(construction);
        return item;
    }

    public void Dispose()
    {
        _services.Dispose();
        SqliteConnection.ClearAllPools();
        Directory.Delete(_folder, recursive: true);
    }
}
