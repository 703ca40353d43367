using RalraRa.Core.Catalog;
using RalraRa.Core.Geometry;

namespace RalraRa.Core.Constructions;

/// <summary>Геометрия разделителя: профиль, грань, область и границы положения.</summary>
public sealed record DividerGeometry(
    SplitNode Split,
    Profile Profile,
    RectMm Face,
    RectMm Region,
    decimal LengthMm,
    decimal MinPositionMm,
    decimal MaxPositionMm
)
{
    /// <summary>Положение оси разделителя.</summary>
    public required decimal AxisMm { get; init; }
    /// <summary>Поле створки, связанное с разделителем.</summary>
    public FieldNode? SashField { get; init; }
    /// <summary>Геометрия створки, связанной с разделителем.</summary>
    public SashGeometry? Sash { get; init; }
    /// <summary>Для профиля не найдено правило.</summary>
    public bool IsRuleMissing { get; init; }

    /// <summary>Профиль примыкания в начале.</summary>
    public Profile StartButt { get; init; } = null!;
    /// <summary>Профиль примыкания в конце.</summary>
    public Profile EndButt { get; init; } = null!;
    /// <summary>Разделитель является штульпом.</summary>
    public bool IsStulp { get; init; }

    /// <summary>Профиль не проверен.</summary>
    public bool IsUnverified { get; init; }
    /// <summary>Угол в начале профиля, градусы.</summary>
    public decimal AngleStartDeg { get; init; } = 90;
    /// <summary>Угол в конце профиля, градусы.</summary>
    public decimal AngleEndDeg { get; init; } = 90;
    /// <summary>Фактический контур грани, если задан.</summary>
    public PolygonMm? FaceShape { get; init; }
    /// <summary>Концы профиля приходятся на углы проёма.</summary>
    public bool EndsAtCorner { get; init; }
    /// <summary>Конец наклонного профиля не проверен.</summary>
    public bool IsSlopeEndUnverified { get; init; }
    /// <summary>Высота или ширина створки в зависимости от ориентации разделителя.</summary>
    public decimal? SashSizeMm => Split.Orientation == SplitOrientation.Horizontal ? Sash?.Outer.Height : Sash?.Outer.Width;
}
