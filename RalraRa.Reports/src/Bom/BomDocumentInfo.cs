/*
 * Names a bill-of-materials document and lists its detail lines.
 */
namespace RalraRa.Reports.Bom;

public sealed record BomDocumentInfo(string Title, IReadOnlyList<string> Details);
