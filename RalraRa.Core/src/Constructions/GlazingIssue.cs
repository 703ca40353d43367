namespace RalraRa.Core.Constructions;

/// <summary>
/// One pane whose filler is absent from the system's thickness table —
/// reported rather than substituted with a neighbouring band.
/// </summary>
public sealed record GlazingIssue(FieldNode Pane, string GlassCode, decimal ThicknessMm);
