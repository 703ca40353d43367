namespace RalraRa.Core.Snapshots;

/// <summary>Which kind of changed item a calculation-change row describes.</summary>
public enum CalculationChangeKind
{
    /// <summary>
    /// The first member, so an unset change reads as Line.
    /// </summary>
    Line,
    Material,
    Drawing,
    Failure,
}
