using RalraRa.Core.Catalog;

namespace RalraRa.Core.Pricing;

/// <summary>
/// Unit price of a profile in a chosen color: the optional override wins, else
/// the profile's base price times (1 + surcharge).
/// </summary>
public static class ProfileColorPricing
{
    /// <summary>
    /// The per-unit price, reading the override from <paramref name="colorPrices"/> — an
    /// explicit argument rather than a navigation, so the math stays runnable in a test.
    /// </summary>
    public static Money ResolveUnitPrice(
        Profile profile,
        Color color,
        IEnumerable<ProfileColorPrice> colorPrices
    )
    {
        ArgumentNullException.ThrowIfNull(profile);
        ArgumentNullException.ThrowIfNull(color);
        ArgumentNullException.ThrowIfNull(colorPrices);

        // Only an exact profile-and-color match counts as an override; when several rows match,
        // the first in the sequence wins.
        var chosen = colorPrices.FirstOrDefault(p => p.ProfileId == profile.Id && p.ColorId == color.Id);

        // The override replaces the price outright, surcharge and all. Without one, a 12%
        // surcharge on a base of 50 gives 50 × 1.12 = 56, in the profile's currency.
        return chosen is not null
            ? chosen.Price
            : profile.Price.Multiply(1m + color.SurchargePercent / 100m);
    }
}
