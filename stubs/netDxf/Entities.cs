// Stands in for the netDxf package (not served here): the entities RalraRa.Drawing's
// ConstructionDxfExporter adds (line, closed polyline, text), each written as its DXF record.
using netDxf.Tables;

namespace netDxf.Entities;

/// <summary>
/// Color is internal in this stub, so callers cannot set it. netDxf's EntityObject exposes Color as
/// a public property.
/// </summary>
public abstract class EntityObject
{
    public Layer Layer { get; set; } = new("0");
    public Linetype Linetype { get; set; } = Linetype.ByLayer;
    public double LinetypeScale { get; set; } = 1.0;
    /// <summary>By layer unless set (dimension blocks colour their parts from the style).</summary>
    internal AciColor Color { get; set; } = AciColor.ByLayer;

    internal abstract string DxfName { get; }
    internal abstract IEnumerable<Vector2> Points { get; }
    internal abstract void WriteData(DxfWriter w);

    internal void Write(DxfWriter w, string owner)
    {
        w.Add(0, DxfName);
        w.Add(5, w.NewHandle());
        w.Add(330, owner);
        w.Add(100, "AcDbEntity");
        w.Add(8, Layer.Name);
        if (Linetype != Linetype.ByLayer)
            w.Add(6, Linetype.Name);
        if (Color.Index != 256)
            w.Add(62, Color.Index);
        if (LinetypeScale != 1.0)
            w.Add(48, LinetypeScale);
        WriteData(w);
    }
}

public sealed class Line(Vector2 startPoint, Vector2 endPoint) : EntityObject
{
    public Vector2 StartPoint { get; } = startPoint;
    public Vector2 EndPoint { get; } = endPoint;

    internal override string DxfName => "LINE";
    internal override IEnumerable<Vector2> Points => [StartPoint, EndPoint];

    internal override void WriteData(DxfWriter w)
    {
        w.Add(100, "AcDbLine");
        w.Point3(10, StartPoint);
        w.Point3(11, EndPoint);
    }
}

public sealed class Polyline2DVertex(Vector2 position)
{
    public Vector2 Position { get; } = position;
}

/// <summary>A light-weight polyline (LWPOLYLINE).</summary>
public sealed class Polyline2D(IEnumerable<Polyline2DVertex> vertexes, bool isClosed) : EntityObject
{
    public IReadOnlyList<Polyline2DVertex> Vertexes { get; } = vertexes.ToList();
    public bool IsClosed { get; } = isClosed;

    internal override string DxfName => "LWPOLYLINE";
    internal override IEnumerable<Vector2> Points => Vertexes.Select(v => v.Position);

    internal override void WriteData(DxfWriter w)
    {
        w.Add(100, "AcDbPolyline");
        w.Add(90, Vertexes.Count);
        w.Add(70, IsClosed ? 1 : 0);
        w.Add(43, 0.0);
        foreach (Polyline2DVertex v in Vertexes)
            w.Point2(10, v.Position);
    }
}

public enum TextAlignment
{
    BaselineLeft,
    MiddleCenter
}

public sealed class Text(string value, Vector2 position, double height) : EntityObject
{
    public string Value { get; } = value;
    public Vector2 Position { get; } = position;
    public double Height { get; } = height;
    public TextAlignment Alignment { get; set; } = TextAlignment.BaselineLeft;
    /// <summary>Degrees, counter-clockwise.</summary>
    public double Rotation { get; set; }

    internal override string DxfName => "TEXT";
    internal override IEnumerable<Vector2> Points => [Position];

    internal override void WriteData(DxfWriter w)
    {
        bool middle = Alignment == TextAlignment.MiddleCenter;
        w.Add(100, "AcDbText");
        w.Point3(10, Position);
        w.Add(40, Height);
        w.Text(1, Value);
        w.Add(50, Rotation);
        w.Add(7, "Standard");
        w.Add(72, middle ? 1 : 0);
        // For any alignment but baseline-left the second alignment point is the one that counts.
        w.Point3(11, Position);
        w.Add(100, "AcDbText");
        w.Add(73, middle ? 2 : 0);
    }
}
