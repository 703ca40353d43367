/*
 * Immutable records holding catalog component values (profiles, rules, glass, colors, hardware)
 * for JSON serialization. Properties are set only through object initializers, and all but three
 * must be supplied there. As records, two instances with equal property values compare equal.
 */
using System.Text.Json.Serialization;
using RalraRa.Core.Catalog;

namespace RalraRa.Core.Snapshots;

public sealed record FrozenProfile
{
    public required string Code { get; init; }

    public required string Name { get; init; }

    public required ProfileRole Role { get; init; }

    public required decimal FaceWidthMm { get; init; }

    public required decimal DepthMm { get; init; }

    /// <summary>
    /// Left out of written JSON when null, so a profile without a track count has no TrackCount key
    /// and reads back as null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? TrackCount { get; init; }

    public required string ReinforcementCode { get; init; }

    public required bool IsArchived { get; init; }

    public required bool IsDefault { get; init; }
}

public sealed record FrozenRule
{
    public required ProfileRuleKind Kind { get; init; }

    public required string FrameCode { get; init; }

    public required string TargetCode { get; init; }

    public required decimal ValueMm { get; init; }

    public required bool IsVerified { get; init; }
}

public sealed record FrozenGlass
{
    public required string Code { get; init; }

    public required string Name { get; init; }

    public required string Formula { get; init; }

    public required decimal ThicknessMm { get; init; }

    public required decimal MinBillableAreaM2 { get; init; }

    /// <summary>
    /// Optional: when not set it holds the enum's default value, which is also skipped when
    /// writing, so reading it back restores the same value.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public ShapedGlassBilling ShapedBilling { get; init; }

    /// <summary>
    /// Likewise optional: 0m is written as no key at all, while 5.5m is written.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public decimal ShapedSurchargePercent { get; init; }
}

public sealed record FrozenColor
{
    public required string Code { get; init; }

    public required string Name { get; init; }

    public required ColorKind Kind { get; init; }

    public required string PreviewHex { get; init; }
}

public sealed record FrozenHardware
{
    public required string Code { get; init; }

    public required string Name { get; init; }

    public required HardwareKind Kind { get; init; }

    public required HardwareUnit Unit { get; init; }

    public required string SystemCode { get; init; }

    public required bool IsArchived { get; init; }

    public required bool IsDefault { get; init; }
}
