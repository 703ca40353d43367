/*
 * Turns bill-of-materials and cutting data into display strings for one fixed culture. Labels come
 * from the shared resource strings looked up with that culture, and numbers, areas and money are
 * formatted with it, while millimetre values go through DecimalParser.Format. Element labels,
 * sizes, angles, areas and warnings are composed from these lookups, so a missing key shows up
 * inline as the bracketed key instead of throwing.
 */
using System.Globalization;
using System.Text;
using RalraRa.Core.Bom;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;
using RalraRa.Localization;

namespace RalraRa.Reports.Bom;

/// <summary>Localized lookup for BoM and enum labels (does not force UI culture).</summary>
public sealed class BomText
{
    /// <summary>
    /// Fixed print order for side labels: Left|Top reads left before top, whatever the flag values
    /// are.
    /// </summary>
    private static readonly MemberSides[] SideOrder =
    [
        MemberSides.Left, MemberSides.Right, MemberSides.Bottom, MemberSides.Top
    ];

    public BomText(CultureInfo culture)
    {
        Culture = culture;
    }

    public CultureInfo Culture { get; }

    /// <summary>
    /// ResourceManager returns null for an unknown key, and the fallback then renders "[key]" so
    /// gaps stay visible in the output.
    /// </summary>
    public string this[string key]
        => Strings.ResourceManager.GetString(key, Culture) ?? $"[{key}]";

    public string Format(string key, params object[] args)
        => string.Format(Culture, this[key], args);

    /// <summary>
    /// The key combines type and value name, e.g. MemberSides.Left looks up
    /// "Enum_MemberSides_Left".
    /// </summary>
    public string Enum(Enum value)
        => this[$"Enum_{value.GetType().Name}_{value}"];

    public string Element(BomLine line)
    {
        ArgumentNullException.ThrowIfNull(line);
        return Element(line.Element, line.ElementNo, line.Sides, line.PaneNo);
    }

    public string Element(
        BomElement element,
        int? number,
        MemberSides sides,
        int? pane = null)
    {
        // The element's resource string gets the field number as its argument, e.g. "3.2" for
        // field 3, pane 2.
        string label = Format($"Bom_Element_{element}", FieldNumber(number, pane));
        // When all four sides are set, the single "all" label replaces the list of four sides.
        if (sides == (MemberSides.Left | MemberSides.Right | MemberSides.Bottom | MemberSides.Top))
            return label + " " + this["Bom_Side_All"];

        // Otherwise each set side is named in SideOrder and joined with "/".
        var parts = SideOrder.Where(side => sides.HasFlag(side)).Select(side => this[$"Bom_Side_{side}"]).ToList();
        // With no side flags the label stands alone, without a trailing space.
        if (parts.Count == 0)
            return label;

        return label + " " + string.Join("/", parts);
    }

    /// <summary>
    /// Without a pane only the field is printed, and a null field yields "". With a pane, the
    /// invariant culture keeps the "field.pane" form, e.g. 4 and 1 give "4.1".
    /// </summary>
    public static string FieldNumber(int? field, int? pane)
        => pane is null ? $"{field}" : string.Create(CultureInfo.InvariantCulture, $"{field}.{pane}");

    public string Size(BomLine? line)
    {
        // A length wins over width and height. With both width and height, inner dimensions select
        // the stepped form, otherwise a glass shape selects the shaped form, otherwise the result
        // is plain "width × height". A null line or missing dimensions yield "".
        string size;
        if (line?.LengthMm is { } length)
            size = Mm(length);
        else if (line?.WidthMm is { } width && line.HeightMm is { } height)
        {
            if (line.InnerWidthMm is { } innerWidth && line.InnerHeightMm is { } innerHeight)
                size = Format("Bom_SteppedGlassSize", Mm(width), Mm(height), Mm(innerWidth), Mm(innerHeight));
            else if (line.GlassShape is { } shape)
                size = ShapedSize(width, height, shape);
            else
                size = Mm(width) + " × " + Mm(height);
        }
        else
            size = string.Empty;

        return size;
    }

    public string SlidingSash(FieldNode field)
    {
        ArgumentNullException.ThrowIfNull(field);
        string line = Format("Pdf_SlidingSash", Enum(field.Fill), Enum(field.SlideTo));
        return field.HasKeyLock ? line + ", " + this["Pdf_KeyLock"] : line;
    }

    public string ShapedSize(decimal widthMm, decimal heightMm, string shape)
    {
        // The parsed shape supplies the left and right side heights that are printed after the
        // overall width and height.
        var (left, right) = GlassOutline.SideHeights(GlassOutline.Parse(shape));
            return Format("Bom_ShapedGlassSize", Mm(widthMm), Mm(heightMm), Mm(left), Mm(right));
    }
    public string Angles(BomLine line)
    {
        // Both angles are required. If one is missing, nothing is printed, not even the machining
        // text.
        if (line.AngleStartDeg is not { } start || line.AngleEndDeg is not { } end)
            return string.Empty;

        return Mm(start) + "° / " + Mm(end) + "°" + Machining(line.MachiningStartMm, line.MachiningEndMm);
    }
    /// <summary>Both machining distances together. Empty when neither is set.</summary>
    public string Machining(decimal? start, decimal? end)
        => start is null && end is null
            ? string.Empty
            : Format("Cutting_Machining", start is null ? "—" : Mm(start.Value), end is null ? "—" : Mm(end.Value));

    public string Area(BomLine line)
    {
        if (line.AreaM2 is not { } area)
            return string.Empty;
        // The billable area appears beside the measured area only when the two differ; equal
        // values print once.
        return line.BillableAreaM2 is { } billable && billable != area
            ? Format("Bom_AreaBillable", Area(area), Area(billable))
            : Area(area);
    }

    public string Quantity(BomLine line)
        => Number(line.Quantity) + " " + Enum(line.Unit);

    public string Warning(ValidationError warning)
    {
        ArgumentNullException.ThrowIfNull(warning);
        // Each argument is localized first, so the message receives readable text rather than raw
        // enums or error objects.
        return Format(warning.MessageKey, warning.Args.Select(Argument).ToArray());
    }

    /// <summary>
    /// Nested errors are formatted recursively through Warning. Unpinned materials become one comma
    /// list of roles, then hardware, then reinforcement notes. Error collections are joined with ";
    /// ", and any other value passes through to string.Format.
    /// </summary>
    private object Argument(object value)
        => value switch
        {
            Enum enumeration => Enum(enumeration),
            ValidationError error => Warning(error),
            UnpinnedMaterials unpinned => string.Join(", ",
                unpinned.Roles.Select(r => Enum(r)).Concat(unpinned.Hardware.Select(h => Enum(h)))
                    .Concat(unpinned.ReinforcedProfiles.Select(p => Format("Order_PinReinforcement", p)))),
            IEnumerable<ValidationError> errors => string.Join("; ", errors.Select(Warning)),
            _ => value
        };

    public string Mm(decimal value)
        => DecimalParser.Format(value);

    /// <summary>
    /// Prints at most three decimals and drops trailing zeros: 1.250 prints as 1.25 and 2.000 as 2.
    /// </summary>
    public string Area(decimal m2)
        => m2.ToString("0.###", Culture);

    public string Number(decimal value)
        => value.ToString("0.###", Culture);

    public string Money(decimal amount)
        => amount.ToString("N2", Culture);
}
