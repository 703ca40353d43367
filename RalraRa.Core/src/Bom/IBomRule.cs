namespace RalraRa.Core.Bom;

/// <summary>
/// One BOM contribution. Rules read the current lines through the builder
/// and add their own.
/// </summary>
public interface IBomRule
{
    /// <summary>
    /// A rule can see lines added by rules that ran before it, so the order in which rules run
    /// matters.
    /// </summary>
    void Apply(BomContext context, BomBuilder builder);
}
