using RalraRa.Core.Catalog;
using RalraRa.Core.Common;

namespace RalraRa.Core.Constructions;

/// <summary>A construction's drawn geometry and its allowance step's errors, shared by the drawing, the tables and the validator.</summary>
public sealed record ConstructionAnalysis(ProfileSystem? System, ConstructionGeometry? Geometry, IReadOnlyList<ValidationError> Errors)
{
    /// <summary>
    /// Both a geometry and zero errors are needed; errors alone with a geometry still count as
    /// invalid.
    /// </summary>
    public bool IsValid => Geometry is not null && Errors.Count == 0;

    /// <summary>
    /// Node errors are matched by the Field text equal to the node id's default Guid string, so
    /// errors keyed any other way are never returned here.
    /// </summary>
    public IEnumerable<ValidationError> ErrorsFor(Guid nodeId) => Errors.Where(e => e.Field == nodeId.ToString());
}
