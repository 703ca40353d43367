using RalraRa.Core.Catalog;

namespace RalraRa.Core.Constructions;

/// <summary>One edge of a field.</summary>
public sealed record FieldEdge(
    FieldEdgeKind Kind,
    Profile? Profile,
    bool IsPassive = false);

/// <summary>The edges of one field's outer zone, top, bottom, left and right.</summary>
public sealed record FieldEdges(FieldEdge Left, FieldEdge Top, FieldEdge Right, FieldEdge Bottom);
