using RalraRa.Core.Constructions;

namespace RalraRa.Drawing;

/// <summary>
/// Darstellungsoptionen der 2D-Konstruktionszeichnung.
/// </summary>
public sealed record DrawingOptions
{
    /// <summary>Welche Ansicht gezeichnet wird.</summary>
    public DrawingView View { get; init; }

    /// <summary>Maßketten und Außenmaße einblenden.</summary>
    public bool ShowDimensions { get; init; } = true;

    /// <summary>Regel für die Griffhöhen.</summary>
    public HandleHeightRule HandleHeights { get; init; }

    /// <summary>
    /// Feldnummern einblenden.
    /// </summary>
    public bool ShowFieldNumbers { get; init; }

    /// <summary>Hervorzuhebender Knoten.</summary>
    public Guid? SelectedNodeId { get; init; }

    /// <summary>
    /// Überschreibt die Profilfarbe.
    /// <see langword="null"/> verwendet die Farbe des Profils.
    /// </summary>
    public string? ProfileColorHex { get; init; }

    /// <summary>Wasserzeichentext der Zeichnung.</summary>
    public string? Watermark { get; init; }

    /// <summary>
    /// Skalierungsfaktor der Zeichnung.
    /// </summary>
    public float Scale { get; init; } = 1f;

    /// <summary>
    /// Farbpalette der Zeichnung.
    /// </summary>
    public DrawingPalette Palette { get; init; } = DrawingPalette.Default;
}
