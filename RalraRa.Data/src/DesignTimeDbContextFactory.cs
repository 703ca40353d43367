using Microsoft.EntityFrameworkCore.Design;

namespace RalraRa.Data;

/// <summary>
/// Lets the EF Core tools (dotnet ef migrations) construct the context
/// without running the application. The database need not exist — only
/// the model is used at design time.
/// </summary>
internal sealed class DesignTimeDbContextFactory : IDesignTimeDbContextFactory<RalraRaDbContext>
{
    /// <summary>
    /// The database file goes in the temp folder because only the model is needed at design time.
    /// </summary>
    public RalraRaDbContext CreateDbContext(string[] args)
        => new(DatabaseInitializer.CreateOptions(
            Path.Combine(Path.GetTempPath(), "ralrara_design.db")));
}
