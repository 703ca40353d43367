using RalraRa.Core.Catalog;
using RalraRa.Core.Geometry;

namespace RalraRa.Core.Constructions;

/// <summary>
/// Одна ось навесной стены (стойка или ригель) с рассчитанными размерами.
/// </summary>
public sealed record CurtainMember(
    SplitOrientation Orientation,
    int Number,
    Profile Profile,
    RectMm Face,
    decimal AxisLengthMm,
    decimal LengthMm,
    CurtainCover Cap,
    CurtainCover PressurePlate)
{
    /// <summary>Разделение, из которого получена ось; null у краевых осей.</summary>
    public SplitNode? Split { get; init; }

    public int Column { get; init; }

    /// <summary>
    /// Edge members have no split, so an edge axis is recognised by a null Split rather than by
    /// position or number.
    /// </summary>
    public bool IsEdge => Split == null;

    /// <summary>
    /// Profiles the member butts against at its start and end; null when nothing is set at that
    /// end.
    /// </summary>
    public Profile? StartButt { get; init; }
    public Profile? EndButt { get; init; }
}

/// <summary>
/// Правило соединения осей, которое нельзя проверить до выбора изделия.
/// </summary>
public sealed record AxisRuleIssue(string Frame, string Target, bool IsMissing)
{
    /// <summary>Ключ строки для отображения; текст формируется по месту показа,
    /// а здесь живут только данные.</summary>
    public string MessageKey => IsMissing ? "Bom_AxisRuleMissing" : "Bom_AxisRuleUnverified";

    /// <summary>
    /// Arguments in the order the message text expects: frame first, then target.
    /// </summary>
    public object[] Args => [Frame, Target];
}
