using RalraRa.Core.Pricing;

namespace RalraRa.Core.Pricing;

/// <summary>
/// Organisation's labour (installation) rates.
/// </summary>
/// <remarks>
/// <para>
/// Two rates, together they make up the labour: a charge <strong>per square metre</strong>
/// of each window and a charge <strong>per window</strong>, which is not ornamental:
/// a small casement costs as much to fit as a large one does, so a flat part is real.
/// Either may be zero, and both zero is a valid setting (labour included in the prices).
/// </para>
/// <para>
/// Always GEL: the organisation's own currency. `Currency` is exposed because
/// an amount without one is a number somebody will eventually misread.
/// </para>
/// </remarks>
public sealed record LabourRates(decimal PerSquareMetre, decimal PerItem)
{
    /// <summary>Why GEL. See the class remarks.</summary>
    public static Currency Currency => Currency.GEL;

    /// <summary>Nothing – labour comes with the material, or is not charged.</summary>
    public static LabourRates None { get; } = new(0m, 0m);

    /// <summary>The labour on one window, from its dimensions in millimetres.</summary>
    public decimal For(decimal widthMm, decimal heightMm)
        => ForArea(widthMm * heightMm / 1_000_000m);

    /// <summary>The labour on <paramref name="areaM2"/> square metres of work.</summary>
    /// <remarks>
    /// The area charge plus the per-window charge.
    /// </remarks>
    public decimal ForArea(decimal areaM2)
        => areaM2 * PerSquareMetre + PerItem;
}
