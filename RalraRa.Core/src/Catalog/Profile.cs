using RalraRa.Core.Pricing;

namespace RalraRa.Core.Catalog;

/// <summary>
/// One profile of a system.
/// </summary>
/// <remarks>
/// A frame and a sash of the same system are legitimately different extrusions
/// with different depths and weights and prices, so each is its own row with
/// its own <see cref="Code"/>.
/// </remarks>
public class Profile : IDefaultable
{
    public int Id { get; set; }
    public int ProfileSystemId { get; set; }
    public ProfileSystem? ProfileSystem { get; set; }

    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public ProfileRole Role { get; set; }

    /// <summary>
    /// How wide the profile is as it appears in an elevation.
    /// </summary>
    public decimal FaceWidthMm { get; set; }

    /// <summary>
    /// Into the wall: the profile's depth, drawn from outside to inside in plan.
    /// </summary>
    public decimal DepthMm { get; set; }
    /// <summary>
    /// Per metre, so a member's weight is this times its cut length.
    /// </summary>
    public decimal WeightKgPerM { get; set; }

    /// <summary>Only meaningful for a <see cref="ProfileRole.Sash"/>; null for every other role.</summary>
    public int? TrackCount { get; set; }

    /// <summary>
    /// What the profile costs by default — the color is the other half
    /// of the price.
    /// </summary>
    public Money Price { get; set; }
    /// <summary>
    /// Says what Price is counted per, so Price cannot be read without it.
    /// </summary>
    public PriceUnit PriceUnit { get; set; }

    /// <summary>
    /// The per-color surcharges on top of <see cref="Price"/>.
    /// </summary>
    public List<ProfileColorPrice> ColorPrices { get; set; } = [];

    /// <summary>
    /// The reinforcement this profile takes — null when it has none.
    /// </summary>
    public int? ReinforcementId { get; set; }
    public Reinforcement? Reinforcement { get; set; }

    public bool IsArchived { get; set; }

    /// <summary>The version Setup uses for this slot; the others are rollback targets.</summary>
    public bool IsDefault { get; set; }
}
