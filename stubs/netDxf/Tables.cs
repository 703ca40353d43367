// Stands in for the netDxf package (not served here): the table records (layer, linetype, dimension
// style) that RalraRa.Drawing's ConstructionDxfExporter calls.
namespace netDxf.Tables;

public sealed class Layer(string name)
{
    public string Name { get; } = name;
    public AciColor Color { get; set; } = AciColor.Default;
}

public sealed class Linetype
{
    private Linetype(string name, string description, params double[] segments)
    {
        Name = name;
        Description = description;
        Segments = segments;
    }

    public string Name { get; }
    internal string Description { get; }
    /// <summary>Dash (positive) and gap (negative) lengths of one repeat of the pattern.</summary>
    internal double[] Segments { get; }

    internal static Linetype ByLayer { get; } = new("ByLayer", "");
    internal static Linetype ByBlock { get; } = new("ByBlock", "");
    internal static Linetype Continuous { get; } = new("Continuous", "Solid line");
    public static Linetype Dashed { get; } = new("DASHED", "Dashed __ __ __", 0.5, -0.25);
}

/// <summary>Dimension ends; only the tick (an oblique stroke, DIMTSZ) is drawn.</summary>
public enum DimensionArrowhead
{
    ArchitecturalTick
}

public sealed class DimensionStyle(string name)
{
    public string Name { get; } = name;
    public double TextHeight { get; set; } = 2.5;
    public double ArrowSize { get; set; } = 2.5;
    public DimensionArrowhead DimArrow1 { get; set; } = DimensionArrowhead.ArchitecturalTick;
    public DimensionArrowhead DimArrow2 { get; set; } = DimensionArrowhead.ArchitecturalTick;
    public AciColor DimLineColor { get; set; } = AciColor.ByBlock;
    public AciColor ExtLineColor { get; set; } = AciColor.ByBlock;
    public AciColor TextColor { get; set; } = AciColor.ByBlock;
    public short LengthPrecision { get; set; } = 4;
    public char DecimalSeparator { get; set; } = '.';
    public bool SuppressLinearTrailingZeros { get; set; }
    public double ExtLineOffset { get; set; } = 0.625;
    public double ExtLineExtend { get; set; } = 1.25;

    internal static DimensionStyle Standard { get; } = new("Standard");

    /// <summary>The measurement as the dimension text shows it.</summary>
    internal string Format(double value)
    {
        string text = value.ToString("F" + LengthPrecision, System.Globalization.CultureInfo.InvariantCulture);
        if (SuppressLinearTrailingZeros && text.Contains('.'))
            text = text.TrimEnd('0').TrimEnd('.');
        return text.Replace('.', DecimalSeparator);
    }
}
