using RalraRa.Core.Common;
using RalraRa.Core.Pricing;

namespace RalraRa.Core.Catalog;

/// <summary>
/// An add-on item sold besides the profiles: a spy-hole, a letterbox, a
/// fixing pack, etc.
/// </summary>
public class Extra : ICatalogMaterial
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public ExtraUnit Unit { get; set; }

    /// <summary>What the workshop pays for it. Nullable: not every extra has a material cost.</summary>
    public decimal? Cost { get; set; }

    public decimal Price { get; set; }
    public Currency Currency { get; set; }

    public bool AppliesMarkup { get; set; }

    /// <summary>
    /// Should be one of RulesFor(Unit); nothing in this class enforces that.
    /// </summary>
    public ExtraQuantityRule QuantityRule { get; set; }

    public bool IsArchived { get; set; }

    /// <summary>
    /// The quantity rules that make sense for a unit: a count of a piece,
    /// a length of a metre, an area of a square metre. Everything else is
    /// meaningless, not just different.
    /// </summary>
    public static IReadOnlyList<ExtraQuantityRule> RulesFor(ExtraUnit unit) => unit switch
    {
        ExtraUnit.Piece => [ExtraQuantityRule.None, ExtraQuantityRule.SashCount, ExtraQuantityRule.PositionCount],
        ExtraUnit.Metre => [ExtraQuantityRule.None, ExtraQuantityRule.Width, ExtraQuantityRule.Height, ExtraQuantityRule.Perimeter],
        ExtraUnit.SquareMetre => [ExtraQuantityRule.None, ExtraQuantityRule.Area, ExtraQuantityRule.SashArea],
        _ => [ExtraQuantityRule.None],
    };
}
