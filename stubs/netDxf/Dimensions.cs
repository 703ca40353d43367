// Stands in for the netDxf package (not served here): the linear and aligned dimensions
// RalraRa.Drawing's ConstructionDxfExporter adds. Each is written as a DIMENSION record with its own
// anonymous block holding the drawn lines, ticks and measurement text.
using netDxf.Tables;

namespace netDxf.Entities;

public abstract class Dimension : EntityObject
{
    private protected Dimension(Vector2 firstPoint, Vector2 secondPoint, double offset, DimensionStyle style)
    {
        FirstReferencePoint = firstPoint;
        SecondReferencePoint = secondPoint;
        Offset = offset;
        Style = style;
    }

    public Vector2 FirstReferencePoint { get; }
    public Vector2 SecondReferencePoint { get; }
    /// <summary>Distance from the midpoint of the reference points to the dimension line.</summary>
    public double Offset { get; }
    public DimensionStyle Style { get; }
    /// <summary>Name of the anonymous block, given when the document is saved.</summary>
    internal string BlockName { get; set; } = "";

    /// <summary>Unit direction of the dimension line.</summary>
    private protected abstract Vector2 Direction { get; }
    private protected abstract int DimensionType { get; }
    private protected virtual void WriteRotation(DxfWriter w) { }

    public double Measurement => Math.Abs(Vector2.Dot(SecondReferencePoint - FirstReferencePoint, Direction));

    internal override string DxfName => "DIMENSION";

    private (Vector2 D1, Vector2 D2) DimensionLine
    {
        get
        {
            Vector2 n = Direction.Perpendicular;
            Vector2 on = 0.5 * (FirstReferencePoint + SecondReferencePoint) + Offset * n;
            return (FirstReferencePoint + Vector2.Dot(on - FirstReferencePoint, n) * n,
                SecondReferencePoint + Vector2.Dot(on - SecondReferencePoint, n) * n);
        }
    }

    /// <summary>Text direction, turned so the text reads left to right or bottom to top.</summary>
    private Vector2 Reading => Direction.X < -1e-9 || (Math.Abs(Direction.X) <= 1e-9 && Direction.Y < 0)
        ? -1 * Direction
        : Direction;

    private Vector2 TextPoint
    {
        get
        {
            var (d1, d2) = DimensionLine;
            return 0.5 * (d1 + d2) + (Style.TextHeight * 0.75) * Reading.Perpendicular;
        }
    }

    internal override IEnumerable<Vector2> Points
    {
        get
        {
            var (d1, d2) = DimensionLine;
            return [FirstReferencePoint, SecondReferencePoint, d1, d2, TextPoint];
        }
    }

    /// <summary>What the dimension's block draws: dimension line, extension lines, ticks and text.</summary>
    internal IEnumerable<EntityObject> BlockEntities()
    {
        var (d1, d2) = DimensionLine;
        yield return new Line(d1, d2) { Color = Style.DimLineColor };
        foreach (var (reference, foot) in new[] { (FirstReferencePoint, d1), (SecondReferencePoint, d2) })
        {
            Vector2 toward = foot - reference;
            if (toward.Length > Style.ExtLineOffset)
            {
                Vector2 u = toward.Normalized(Direction);
                yield return new Line(reference + Style.ExtLineOffset * u, foot + Style.ExtLineExtend * u)
                {
                    Color = Style.ExtLineColor
                };
            }

            // Architectural tick: an oblique stroke across the dimension line.
            Vector2 tick = (0.5 * Style.ArrowSize) * (Direction + Direction.Perpendicular).Normalized(Direction);
            yield return new Line(foot - tick, foot + tick) { Color = Style.DimLineColor };
        }

        yield return new Text(Style.Format(Measurement), TextPoint, Style.TextHeight)
        {
            Color = Style.TextColor,
            Alignment = TextAlignment.MiddleCenter,
            Rotation = Math.Atan2(Reading.Y, Reading.X) * 180 / Math.PI
        };
    }

    internal override void WriteData(DxfWriter w)
    {
        w.Add(100, "AcDbDimension");
        w.Add(2, BlockName);
        w.Point3(10, DimensionLine.D2);
        w.Point3(11, TextPoint);
        // 32: the block is referenced by this dimension only.
        w.Add(70, DimensionType | 32);
        w.Add(42, Measurement);
        w.Add(3, Style.Name);
        w.Add(100, "AcDbAlignedDimension");
        w.Point3(13, FirstReferencePoint);
        w.Point3(14, SecondReferencePoint);
        WriteRotation(w);
    }
}

/// <summary>A dimension measured along a fixed angle (0 horizontal, 90 vertical).</summary>
public sealed class LinearDimension(Vector2 firstPoint, Vector2 secondPoint, double offset, double rotation, DimensionStyle style)
    : Dimension(firstPoint, secondPoint, offset, style)
{
    /// <summary>Degrees.</summary>
    public double Rotation { get; } = rotation;

    private protected override Vector2 Direction =>
        new(Math.Cos(Rotation * Math.PI / 180), Math.Sin(Rotation * Math.PI / 180));
    private protected override int DimensionType => 0;

    private protected override void WriteRotation(DxfWriter w)
    {
        w.Add(50, Rotation);
        w.Add(100, "AcDbRotatedDimension");
    }
}

/// <summary>A dimension measured along the line between its two points.</summary>
public sealed class AlignedDimension(Vector2 firstPoint, Vector2 secondPoint, double offset, DimensionStyle style)
    : Dimension(firstPoint, secondPoint, offset, style)
{
    private protected override Vector2 Direction => (SecondReferencePoint - FirstReferencePoint).Normalized(new Vector2(1, 0));
    private protected override int DimensionType => 1;
}
