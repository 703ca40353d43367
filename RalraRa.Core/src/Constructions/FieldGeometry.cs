using RalraRa.Core.Geometry;

namespace RalraRa.Core.Constructions;

/// <summary>Геометрия поля: просвет, рёбра, створка и заполнения.</summary>
public sealed record FieldGeometry(
    FieldNode Field,
    RectMm Light,
    FieldEdges Edges,
    SashGeometry? Sash,
    IReadOnlyList<PaneGeometry> Panes
)
{
    /// <summary>Прямоугольник осей поля, если задан.</summary>
    public RectMm? Axes { get; init; }

    /// <summary>Геометрия рамки форточки, если есть.</summary>
    public SashGeometry? VentFrame { get; init; }

    /// <summary>Стекло первого заполнения.</summary>
    public RectMm Glass => Panes[0].Glass;

    /// <summary>Суммарная площадь стёкол всех заполнений.</summary>
    public decimal GlassAreaM2 => Panes.Sum(p => p.GlassAreaM2);

    /// <summary>Видимый контур проёма, если задана фактическая форма.</summary>
    public PolygonMm? LightShape { get; init; }

    /// <summary>Рёбра фактического контура проёма.</summary>
    public IReadOnlyList<FieldEdge> ShapeEdges { get; init; } = null!;

    /// <summary>Левая или правая граница поля пассивна.</summary>
    public bool IsPassive => Edges.Left.IsPassive || Edges.Right.IsPassive;

    /// <summary>Поле содержит более одного заполнения.</summary>
    public bool IsDivided => Panes.Count > 1;
}
