using RalraRa.Core.Pricing;

namespace RalraRa.Core.Catalog;

/// <summary>One color's surcharge on a profile — see <see cref="Profile.ColorPrices"/>.</summary>
public class ProfileColorPrice
{
    public int Id { get; set; }
    public int ProfileId { get; set; }
    public Profile? Profile { get; set; }

    /// <summary>
    /// A colour missing from ColorPrices has no surcharge row.
    /// </summary>
    public int ColorId { get; set; }
    public Color? Color { get; set; }

    /// <summary>Added on top of the profile's base price.</summary>
    public Money Price { get; set; }
}
