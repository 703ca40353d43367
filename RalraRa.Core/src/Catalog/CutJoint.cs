namespace RalraRa.Core.Catalog;

/// <summary>How a profile meets its perpendicular neighbour.</summary>
public enum CutJoint
{
    /// <summary>
    /// The first member, so an unset joint reads as a square butt cut.
    /// </summary>
    Butt90,
    Mitre45,
}
