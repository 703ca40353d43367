/*
 * Builds the culture-specific text for cutting-plan reports. It hands resource lookups, enum
 * names, millimetre formatting, machining and warnings to one wrapped BomText created with the
 * same culture. It adds cutting-specific compositions such as group names, piece labels, bar
 * sources and remainders, so every number and message follows that single culture.
 */
using System.Globalization;
using RalraRa.Core.Common;
using RalraRa.Core.Cutting;
using RalraRa.Reports.Bom;

namespace RalraRa.Reports.Cutting;

public sealed class CuttingText
{
    private readonly BomText _bom;

    public CuttingText(CultureInfo culture) => _bom = new BomText(culture);
    public CultureInfo Culture => _bom.Culture;
    public string this[string key] => _bom[key];
    public string Format(string key, params object[] args) => _bom.Format(key, args);
    public string Kind(CutMaterialKind kind) => _bom.Enum(kind);
    public string GroupName(CutGroupKey key)
    {
        ArgumentNullException.ThrowIfNull(key);
        // A group without a colour shows only its code; with a colour code "C" and code "P" it
        // reads "P · C".
        return key.ColorCode is null ? key.Code : $"{key.Code} · {key.ColorCode}";
    }

    public string PieceLabel(CutPieceLabel label, bool withOrder)
    {
        // A missing label gives an empty string instead of throwing, unlike the other methods
        // here.
        if (label is null)
            return string.Empty;
        // The copy index is appended only when the piece is cut more than once: position 3, copy 1
        // of 2 gives "3/1"; a single copy shows just "3", formatted in the report culture.
        var position = label.CopyCount > 1 ? $"{label.Position}/{label.Copy}" : label.Position.ToString(Culture);
        var text = $"{Format("Cutting_Position", position)} · {_bom.Element(label.Element, label.ElementNo, label.Sides, label.PaneNo)}";
        return withOrder ? $"{label.OrderNumber} · {text}" : text;
    }

    public string Angles(CutPiece piece)
    {
        ArgumentNullException.ThrowIfNull(piece);
        return $"{Mm(piece.AngleStartDeg)}° / {Mm(piece.AngleEndDeg)}°{_bom.Machining(piece.Label?.MachiningStartMm, piece.Label?.MachiningEndMm)}";
    }

    public string NewBars(CutGroupResult group)
    {
        ArgumentNullException.ThrowIfNull(group);
        // One "count × length" entry per new-bar length, joined with " + ", for example "2 × a + 1
        // × b"; with no new bars the result is an empty string.
        return string.Join(" + ", group.NewBarsByLength.Select(b => $"{b.Count} × {Mm(b.LengthMm)}"));
    }

    public string BarSource(CutBar bar)
    {
        ArgumentNullException.ThrowIfNull(bar);
        var offcut = bar.Offcut;
        // With no offcut the bar is new stock; an offcut with a blank source order uses the
        // shorter message without an order number.
        if (offcut is null)
            return Format("Cutting_NewBar", Mm(bar.LengthMm));
        return string.IsNullOrWhiteSpace(offcut.SourceOrderNumber)
            ? Format("Cutting_FromOffcut", Mm(bar.LengthMm))
            : Format("Cutting_FromOffcutOrder", Mm(bar.LengthMm), offcut.SourceOrderNumber!);
    }

    public string Remainder(CutBar bar)
    {
        ArgumentNullException.ThrowIfNull(bar);
        // When a usable offcut length is set, the remainder is reported as a reusable offcut
        // together with that length; otherwise the whole remainder is reported as waste.
        return bar.NewOffcutLengthMm is { } usable
            ? Format("Cutting_RemainderOffcut", Mm(bar.RemainderMm), Mm(usable))
            : Format("Cutting_RemainderWaste", Mm(bar.RemainderMm));
    }

    public string Warning(ValidationError warning) => _bom.Warning(warning);
    public string Mm(decimal value) => _bom.Mm(value);
    /// <summary>
    /// Converts millimetres to metres with two decimals and culture group separators: 2500 mm gives
    /// "2.50" in an invariant-style culture.
    /// </summary>
    public string Metres(decimal mm) => (mm / 1000m).ToString("N2", Culture);
    /// <summary>
    /// Up to two decimals, trailing zeros dropped: 12.5 gives "12.5 %" and 12 gives "12 %".
    /// </summary>
    public string Percent(decimal value) => value.ToString("0.##", Culture) + " %";
}
