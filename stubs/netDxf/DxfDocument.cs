// Stands in for the netDxf package (not served here): the document that RalraRa.Drawing's
// ConstructionDxfExporter fills and saves. Save writes an ASCII DXF of AutoCAD 2000 (AC1015) with a
// header (units, extents), the tables (linetypes, layers, text and dimension styles, block records),
// the dimension blocks, the entities and the root dictionary.
using System.Globalization;
using System.Text;
using netDxf.Entities;
using netDxf.Tables;

namespace netDxf;

public sealed class HeaderVariables
{
    public Units.DrawingUnits InsUnits { get; set; } = Units.DrawingUnits.Unitless;
}

public sealed class DrawingEntities
{
    private readonly List<EntityObject> _all = [];

    public void Add(EntityObject entity) => _all.Add(entity);

    internal IReadOnlyList<EntityObject> All => _all;
}

/// <summary>
/// This stub's Save returns nothing and always writes ASCII. netDxf's Save(Stream) returns whether
/// it succeeded and can also write binary DXF.
/// </summary>
public sealed class DxfDocument
{
    public HeaderVariables DrawingVariables { get; } = new();
    public DrawingEntities Entities { get; } = new();

    /// <summary>Writes the document; the stream is left open.</summary>
    public void Save(Stream stream)
    {
        IReadOnlyList<EntityObject> entities = Entities.All;
        List<Dimension> dimensions = entities.OfType<Dimension>().ToList();
        for (int i = 0; i < dimensions.Count; i++)
            dimensions[i].BlockName = "*D" + (i + 1);

        var layers = new List<Layer> { new("0") }.Concat(entities.Select(e => e.Layer))
            .DistinctBy(l => l.Name, StringComparer.OrdinalIgnoreCase).ToList();
        var linetypes = new List<Linetype> { Linetype.ByBlock, Linetype.ByLayer, Linetype.Continuous }
            .Concat(entities.Select(e => e.Linetype)).DistinctBy(l => l.Name, StringComparer.OrdinalIgnoreCase).ToList();
        var styles = new List<DimensionStyle> { DimensionStyle.Standard }.Concat(dimensions.Select(d => d.Style))
            .DistinctBy(s => s.Name, StringComparer.OrdinalIgnoreCase).ToList();
        List<Vector2> points = entities.SelectMany(e => e.Points).ToList();
        Vector2 min = points.Count == 0 ? new(0, 0) : new(points.Min(p => p.X), points.Min(p => p.Y));
        Vector2 max = points.Count == 0 ? new(0, 0) : new(points.Max(p => p.X), points.Max(p => p.Y));

        var w = new DxfWriter();
        string rootDictionary = w.NewHandle();
        w.Section("CLASSES");
        w.Add(0, "ENDSEC");

        w.Section("TABLES");
        string table = w.Table("VPORT", 1);
        w.Record("VPORT", table, "AcDbViewportTableRecord", "*ACTIVE");
        WriteActiveViewport(w, min, max);
        w.Add(0, "ENDTAB");

        table = w.Table("LTYPE", linetypes.Count);
        foreach (Linetype linetype in linetypes)
        {
            w.Record("LTYPE", table, "AcDbLinetypeTableRecord", linetype.Name);
            w.Text(3, linetype.Description);
            w.Add(72, 65);
            w.Add(73, linetype.Segments.Length);
            w.Add(40, linetype.Segments.Sum(Math.Abs));
            foreach (double segment in linetype.Segments)
            {
                w.Add(49, segment);
                w.Add(74, 0);
            }
        }
        w.Add(0, "ENDTAB");

        table = w.Table("LAYER", layers.Count);
        foreach (Layer layer in layers)
        {
            w.Record("LAYER", table, "AcDbLayerTableRecord", layer.Name);
            w.Add(62, layer.Color.Index);
            w.Add(6, Linetype.Continuous.Name);
        }
        w.Add(0, "ENDTAB");

        table = w.Table("STYLE", 1);
        w.Record("STYLE", table, "AcDbTextStyleTableRecord", "Standard");
        w.Add(40, 0.0);
        w.Add(41, 1.0);
        w.Add(50, 0.0);
        w.Add(71, 0);
        w.Add(42, 2.5);
        w.Add(3, "txt");
        w.Add(4, "");
        w.Add(0, "ENDTAB");

        w.Table("VIEW", 0);
        w.Add(0, "ENDTAB");
        w.Table("UCS", 0);
        w.Add(0, "ENDTAB");

        table = w.Table("APPID", 1);
        w.Record("APPID", table, "AcDbRegAppTableRecord", "ACAD");
        w.Add(0, "ENDTAB");

        List<string> styleHandles = styles.Select(_ => w.NewHandle()).ToList();
        table = w.Table("DIMSTYLE", styles.Count);
        w.Add(100, "AcDbDimStyleTable");
        w.Add(71, styles.Count);
        foreach (string handle in styleHandles)
            w.Add(340, handle);
        for (int i = 0; i < styles.Count; i++)
            WriteDimensionStyle(w, table, styleHandles[i], styles[i]);
        w.Add(0, "ENDTAB");

        var blockNames = new List<string> { "*Model_Space", "*Paper_Space" }.Concat(dimensions.Select(d => d.BlockName)).ToList();
        table = w.Table("BLOCK_RECORD", blockNames.Count);
        List<string> blockRecords = blockNames.Select(name => w.Record("BLOCK_RECORD", table, "AcDbBlockTableRecord", name)).ToList();
        w.Add(0, "ENDTAB");
        w.Add(0, "ENDSEC");

        w.Section("BLOCKS");
        for (int i = 0; i < blockNames.Count; i++)
        {
            // BLOCK and ENDBLK carry the same entity header; only the record and subclass differ.
            void Header(string record, string subclass)
            {
                w.Add(0, record);
                w.Add(5, w.NewHandle());
                w.Add(330, blockRecords[i]);
                w.Add(100, "AcDbEntity");
                if (i == 1)
                    w.Add(67, 1);
                w.Add(8, "0");
                w.Add(100, subclass);
            }

            Header("BLOCK", "AcDbBlockBegin");
            w.Text(2, blockNames[i]);
            w.Add(70, i >= 2 ? 1 : 0);
            w.Point3(10, new Vector2(0, 0));
            w.Text(3, blockNames[i]);
            w.Add(1, "");
            if (i >= 2)
            {
                foreach (EntityObject part in dimensions[i - 2].BlockEntities())
                    part.Write(w, blockRecords[i]);
            }
            Header("ENDBLK", "AcDbBlockEnd");
        }
        w.Add(0, "ENDSEC");

        w.Section("ENTITIES");
        foreach (EntityObject entity in entities)
            entity.Write(w, blockRecords[0]);
        w.Add(0, "ENDSEC");

        w.Section("OBJECTS");
        string groups = w.NewHandle();
        w.Add(0, "DICTIONARY");
        w.Add(5, rootDictionary);
        w.Add(330, "0");
        w.Add(100, "AcDbDictionary");
        w.Add(281, 1);
        w.Add(3, "ACAD_GROUP");
        w.Add(350, groups);
        w.Add(0, "DICTIONARY");
        w.Add(5, groups);
        w.Add(330, rootDictionary);
        w.Add(100, "AcDbDictionary");
        w.Add(281, 1);
        w.Add(0, "ENDSEC");
        w.Add(0, "EOF");

        var header = new DxfWriter();
        header.Section("HEADER");
        header.Variable("$ACADVER", 1, "AC1015");
        header.Variable("$DWGCODEPAGE", 3, "ANSI_1252");
        header.Add(9, "$INSBASE");
        header.Point3(10, new Vector2(0, 0));
        header.Add(9, "$EXTMIN");
        header.Point3(10, min);
        header.Add(9, "$EXTMAX");
        header.Point3(10, max);
        header.Add(9, "$LTSCALE");
        header.Add(40, 1.0);
        header.Add(9, "$INSUNITS");
        header.Add(70, (int)DrawingVariables.InsUnits);
        header.Variable("$HANDSEED", 5, w.NewHandle());
        header.Add(0, "ENDSEC");

        using var writer = new StreamWriter(stream, Encoding.ASCII, leaveOpen: true);
        writer.Write(header.ToString());
        writer.Write(w.ToString());
    }

    private static void WriteActiveViewport(DxfWriter w, Vector2 min, Vector2 max)
    {
        // The view shows the whole drawing with a tenth around it.
        double width = Math.Max(max.X - min.X, 1), height = Math.Max(max.Y - min.Y, 1);
        w.Point2(10, new Vector2(0, 0));
        w.Point2(11, new Vector2(1, 1));
        w.Point2(12, 0.5 * (min + max));
        w.Point2(13, new Vector2(0, 0));
        w.Point2(14, new Vector2(10, 10));
        w.Point2(15, new Vector2(10, 10));
        w.Point3(16, new Vector2(0, 0), 1);
        w.Point3(17, new Vector2(0, 0));
        w.Add(40, height * 1.1);
        w.Add(41, width / height);
        w.Add(42, 50.0);
        w.Add(43, 0.0);
        w.Add(44, 0.0);
        w.Add(50, 0.0);
        w.Add(51, 0.0);
        w.Add(71, 0);
        w.Add(72, 100);
        w.Add(73, 1);
        w.Add(74, 3);
        w.Add(75, 0);
        w.Add(76, 0);
        w.Add(77, 0);
        w.Add(78, 0);
    }

    private static void WriteDimensionStyle(DxfWriter w, string table, string handle, DimensionStyle style)
    {
        w.Add(0, "DIMSTYLE");
        w.Add(105, handle);
        w.Add(330, table);
        w.Add(100, "AcDbSymbolTableRecord");
        w.Add(100, "AcDbDimStyleTableRecord");
        w.Text(2, style.Name);
        w.Add(70, 0);
        w.Add(40, 1.0);
        w.Add(41, style.ArrowSize);
        w.Add(42, style.ExtLineOffset);
        w.Add(44, style.ExtLineExtend);
        w.Add(77, 1);
        w.Add(78, style.SuppressLinearTrailingZeros ? 8 : 0);
        w.Add(140, style.TextHeight);
        w.Add(142, style.ArrowSize);
        w.Add(147, style.TextHeight / 4);
        w.Add(176, style.DimLineColor.Index);
        w.Add(177, style.ExtLineColor.Index);
        w.Add(178, style.TextColor.Index);
        w.Add(271, style.LengthPrecision);
        w.Add(278, style.DecimalSeparator);
    }
}

/// <summary>Collects DXF group code / value pairs and hands out entity handles.</summary>
internal sealed class DxfWriter
{
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    private readonly StringBuilder _text = new();
    private int _nextHandle = 1;

    public string NewHandle() => (_nextHandle++).ToString("X", Invariant);

    public void Add(int code, string value) => _text.Append(code.ToString(Invariant).PadLeft(3)).Append("\r\n").Append(value).Append("\r\n");
    public void Add(int code, int value) => Add(code, value.ToString(Invariant));
    public void Add(int code, double value) => Add(code, value.ToString("0.0###########", Invariant));

    /// <summary>Text outside ASCII is written as \U+XXXX, which CAD programs read back.</summary>
    public void Text(int code, string value)
    {
        var sb = new StringBuilder(value.Length);
        foreach (char c in value)
        {
            if (c < 128 && !char.IsControl(c))
                sb.Append(c);
            else if (!char.IsControl(c))
                sb.Append("\\U+").Append(((int)c).ToString("X4", Invariant));
        }
        Add(code, sb.ToString());
    }

    public void Point2(int code, Vector2 p)
    {
        Add(code, p.X);
        Add(code + 10, p.Y);
    }

    public void Point3(int code, Vector2 p, double z = 0)
    {
        Point2(code, p);
        Add(code + 20, z);
    }

    public void Section(string name)
    {
        Add(0, "SECTION");
        Add(2, name);
    }

    public void Variable(string name, int code, string value)
    {
        Add(9, name);
        Add(code, value);
    }

    /// <summary>Opens a table; returns its handle, which its records name as owner.</summary>
    public string Table(string name, int count)
    {
        string handle = NewHandle();
        Add(0, "TABLE");
        Add(2, name);
        Add(5, handle);
        Add(330, "0");
        Add(100, "AcDbSymbolTable");
        Add(70, count);
        return handle;
    }

    /// <summary>Starts a table record; returns its handle.</summary>
    public string Record(string type, string table, string subclass, string name)
    {
        string handle = NewHandle();
        Add(0, type);
        Add(5, handle);
        Add(330, table);
        Add(100, "AcDbSymbolTableRecord");
        Add(100, subclass);
        Text(2, name);
        Add(70, 0);
        return handle;
    }

    public override string ToString() => _text.ToString();
}
