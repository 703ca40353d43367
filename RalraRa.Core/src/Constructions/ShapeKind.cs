namespace RalraRa.Core.Constructions;

/// <summary>The outline of a construction.</summary>
public enum ShapeKind
{
    /// <summary>
    /// The first member, so an unset shape reads as Rectangle.
    /// </summary>
    Rectangle,
    Trapezoid,
    Gable,
    Custom,
}
