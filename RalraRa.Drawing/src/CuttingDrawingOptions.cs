namespace RalraRa.Drawing;

/// <summary>
/// Layoutmaße der Zuschnittbänder. Alle Maße werden mit <see cref="Scale"/>
/// multipliziert; die Stablängen werden an die verfügbare Breite angepasst.
/// </summary>
public sealed record CuttingDrawingOptions(
    float Scale = 1f,
    float RowHeight = 30f,
    float RowGap = 12f,
    float LabelWidth = 110f,
    float Padding = 8f);
