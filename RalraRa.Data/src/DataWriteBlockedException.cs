using Microsoft.EntityFrameworkCore;

namespace RalraRa.Data;

/// <summary>
/// A save was rejected by the configured <see cref="IDataWriteGate"/>.
/// </summary>
public sealed class DataWriteBlockedException : Exception
{
    /// <summary>
    /// Only the message is kept; the exception wraps no inner one.
    /// </summary>
    public DataWriteBlockedException(string message) : base(message)
    {
    }
}

/// <summary>
/// Applies a write gate to a context through AddInterceptors.
/// </summary>
public static class DataWriteGuardExtensions
{
    /// <summary>
    /// Guards the context built on this builder with <paramref name="gate"/>.
    /// </summary>
    public static DbContextOptionsBuilder UseWriteGate(
        this DbContextOptionsBuilder options, IDataWriteGate gate)
    {
        // A fresh guard for each builder, all sharing the same gate.
        options.AddInterceptors(new DataWriteGuard(gate));
        return options;
    }
}
