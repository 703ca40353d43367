namespace RalraRa.Core.Catalog;

/// <summary>How a mullion and transom join.</summary>
public enum MullionJoint
{
    /// <summary>
    /// The first member, so an unset joint reads as Mechanical.
    /// </summary>
    Mechanical,
    Welded,
}
