using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace RalraRa.Data;

/// <summary>
/// Refuses a save that would change data, and a bulk update or delete, while the gate does not
/// allow writing. Reads and saves with nothing to write pass.
/// </summary>
internal sealed class DataWriteGuard(IDataWriteGate gate) : SaveChangesInterceptor, IDbCommandInterceptor
{
    public override InterceptionResult<int> SavingChanges(
        DbContextEventData eventData, InterceptionResult<int> result)
    {
        Check(eventData.Context);
        return result;
    }

    public override ValueTask<InterceptionResult<int>> SavingChangesAsync(
        DbContextEventData eventData, InterceptionResult<int> result,
        CancellationToken cancellationToken = default)
    {
        Check(eventData.Context);
        return ValueTask.FromResult(result);
    }

    // ExecuteDelete and ExecuteUpdate go straight to the database without SaveChanges.
    public InterceptionResult<int> NonQueryExecuting(
        DbCommand command, CommandEventData eventData, InterceptionResult<int> result)
    {
        Check(null);
        return result;
    }

    public ValueTask<InterceptionResult<int>> NonQueryExecutingAsync(
        DbCommand command, CommandEventData eventData, InterceptionResult<int> result,
        CancellationToken cancellationToken = default)
    {
        Check(null);
        return ValueTask.FromResult(result);
    }

    private void Check(DbContext? context)
    {
        // HasChanges detects changes first, so a save with nothing to write is not refused.
        if (!gate.CanWrite && (context is null || context.ChangeTracker.HasChanges()))
        {
            throw new DataWriteBlockedException(gate.BlockedMessage);
        }
    }
}
