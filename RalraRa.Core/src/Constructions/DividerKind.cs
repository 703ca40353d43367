namespace RalraRa.Core.Constructions;

/// <summary>
/// The first member, so an unset divider kind reads as a real mullion.
/// </summary>
public enum DividerKind
{
    /// <summary>Real mullion/transom.</summary>
    Mullion,
    /// <summary>False divider.</summary>
    FalseMullion,
}
