using RalraRa.Core.Orders;

namespace RalraRa.Core.Profit;

/// <summary>
/// What kind of profile family a <see cref="ProfitSystemKey"/> speaks for. <see cref="ProfitSystemKind.System"/>
/// is a provenance fact the cost map read out of a card - the same <c>System</c> word the
/// profile report and the calculation panel show - and <see cref="ProfitSystemKind.Unreadable"/> is the honest
/// bucket for a cut the engine could not read position figures out of, where the family cannot
/// be told apart from the names its cost owners used.
/// </summary>
public enum ProfitSystemKind
{
    /// <summary>A family the cost map read out of a card, told by its provenance <c>System</c>.</summary>
    System,

    /// <summary>
    /// A cut whose position figures were unreadable - it carries no <c>System</c>, and the lines a
    /// cost owner priced it under do not say which family they meant.
    /// </summary>
    Unreadable,

    /// <summary>Lines that carry no family at all.</summary>
    OrderLines,
}

/// <summary>
/// A report's handle on a profile family. Two verdicts can meet on the same display name -
/// a readable family labelled <c>Системы 58</c> and an unreadable cut folded under the same
/// label - and only a keyed value keeps them as the two separate lines the owner asked for.
/// </summary>
public readonly record struct ProfitSystemKey(ProfitSystemKind Kind, string Code)
{
    /// <summary>The only value an <see cref="ProfitSystemKind.Unreadable"/> key carries.</summary>
    public static readonly ProfitSystemKey Unreadable = new(ProfitSystemKind.Unreadable, string.Empty);

    /// <summary>
    /// The catch-all group for lines that carry no family - extras, and
    /// items on orders that were not re-checked with the family stamped in. Shown as
    /// «Без системы», never folded into the unreadable bucket (which speaks of cuts).
    /// </summary>
    public static readonly ProfitSystemKey OrderLines = new(ProfitSystemKind.OrderLines, string.Empty);

    /// <summary>A readable family, keyed by its exact provenance <c>System</c> code.</summary>
    public static ProfitSystemKey System(string code) => new(ProfitSystemKind.System, code);
}

/// <summary>
/// A line's sale and cost filed under the profile family its cost comes from - the piece a report
/// groups by. Carries the line itself and not a cost, so adding up the parts redoes the same
/// per-unknown-material rule the order total obeys. The line travels with the part, whole, so a
/// regrouping over other axes (a customer, a period) keeps each line bucketed under its own family.
/// </summary>
public sealed record ProfitSystemPart(ProfitSystemKey System, ProfitLine Line);
