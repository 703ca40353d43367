namespace RalraRa.Core.Constructions;

/// <summary>
/// Расчётные оси навесной стены: вертикальные стойки и горизонтальные ригели.
/// </summary>
public sealed class CurtainWallGeometry(
    IReadOnlyList<CurtainMember> members,
    IReadOnlyList<AxisRuleIssue> ruleIssues)
{
    public IReadOnlyList<CurtainMember> Members { get; } = members;

    /// <summary>Правила соединения, которые нельзя проверить до выбора изделия.</summary>
    public IReadOnlyList<AxisRuleIssue> RuleIssues { get; } = ruleIssues;

    /// <summary>
    /// Vertical members are mullions and horizontal ones transoms; a member appears in exactly one
    /// of the two sequences.
    /// </summary>
    public IEnumerable<CurtainMember> Mullions =>
        Members.Where(m => m.Orientation == SplitOrientation.Vertical);

    /// <summary>
    /// Both sequences are filtered lazily on each enumeration, so keep Members unchanged while
    /// iterating.
    /// </summary>
    public IEnumerable<CurtainMember> Transoms =>
        Members.Where(m => m.Orientation == SplitOrientation.Horizontal);
}
