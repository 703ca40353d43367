namespace RalraRa.Core.Constructions;

/// <summary>What the other side of a field's edge meets.</summary>
public enum FieldEdgeKind
{
    /// <summary>
    /// The first member, so an unset edge reads as Frame.
    /// </summary>
    Frame,
    Threshold,
    Mullion,
    Transom,
    Sash,
    /// <summary>A false divider.</summary>
    FalseMullion,
}
