namespace RalraRa.Core.Catalog;

/// <summary>How a shaped pane is billed.</summary>
public enum ShapedGlassBilling
{
    /// <summary>The bounding rectangle.</summary>
    BoundingRectangle,
    /// <summary>The pane's real area.</summary>
    RealArea,
}
