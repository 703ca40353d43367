using RalraRa.Core.Pricing;

namespace RalraRa.Core.Catalog;

/// <summary>
/// How two of a system's profiles relate to each other.
/// </summary>
public class ProfileRule
{
    public int Id { get; set; }
    public int ProfileSystemId { get; set; }

    public ProfileRuleKind Kind { get; set; }

    /// <summary>The first profile of the pair — for stulp rules, the stulp.</summary>
    public int? FrameProfileId { get; set; }
    public Profile? FrameProfile { get; set; }

    /// <summary>
    /// The profile the rule applies to — a sash for stulp rules.
    /// </summary>
    public int? TargetProfileId { get; set; }
    public Profile? TargetProfile { get; set; }
    public decimal ValueMm { get; set; }
    public string? Note { get; set; }

    /// <summary>
    /// False for a row seeded with a reasonable default rather than a
    /// measurement. The UI surfaces this so nobody mistakes a default for
    /// ground truth.
    /// </summary>
    public bool IsVerified { get; set; } = true;
}
