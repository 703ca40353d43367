namespace RalraRa.Data;

/// <summary>
/// Decides whether the program may write, export and optimise. <see cref="DataWriteGuard"/> asks
/// it before every save of a context built with <see cref="DataWriteGuardExtensions.UseWriteGate"/>.
/// </summary>
public interface IDataWriteGate
{
    /// <summary>Whether data may be written now.</summary>
    bool CanWrite { get; }

    /// <summary>Why writing is blocked, shown to the user.</summary>
    string BlockedMessage { get; }

    /// <summary>True when editing may go on; otherwise the block is reported.</summary>
    bool EnsureCanEdit();

    /// <summary>True when exporting may go on; otherwise the block is reported.</summary>
    bool EnsureCanExport();

    /// <summary>True when optimising may go on; otherwise the block is reported.</summary>
    bool EnsureCanOptimise();
}
