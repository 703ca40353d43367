using System.Text.Json;
using System.Text.Json.Serialization;
using RalraRa.Core.Catalog;

namespace RalraRa.Core.Snapshots;

/// <summary>
/// The catalog entries an order's positions use, frozen with the order: detached from
/// the database, restored by <see cref="FrozenCatalogBuilder.Restore"/>.
/// </summary>
public sealed record FrozenCatalog
{
    public IReadOnlyList<FrozenSystem> Systems { get; init; } = [];
    public IReadOnlyList<FrozenGlass> Glasses { get; init; } = [];
    public IReadOnlyList<FrozenColor> Colors { get; init; } = [];
    public IReadOnlyList<FrozenHardware> Hardware { get; init; } = [];
    public IReadOnlyList<FrozenReinforcement> Reinforcements { get; init; } = [];
}

/// <summary>A profile system as frozen: its settings, the used profiles and the rules between them.</summary>
public sealed record FrozenSystem
{
    public required string Code { get; init; }
    public required string Name { get; init; }
    public required Material Material { get; init; }
    public required SystemKind Kind { get; init; }
    public required decimal WeldAllowancePerEndMm { get; init; }
    public required decimal MinFieldSizeMm { get; init; }
    public required decimal MinSashWidthMm { get; init; }
    public required decimal MinSashHeightMm { get; init; }
    public required decimal MaxSashWidthMm { get; init; }
    public required decimal MaxSashHeightMm { get; init; }
    public required decimal MaxDoorLeafWidthMm { get; init; }
    public required decimal MaxDoorLeafHeightMm { get; init; }
    public required MullionJoint MullionJoint { get; init; }
    public required CutJoint ThresholdJoint { get; init; }
    public required CutJoint BeadJoint { get; init; }
    public required GlassRounding GlassRounding { get; init; }
    public required bool ShapedGlassVerified { get; init; }
    public required int DoorHingeCount { get; init; }
    public required decimal SashHandleHeightPercent { get; init; }
    public required decimal DoorHandleHeightMm { get; init; }

    /// <summary>
    /// Null stands for the system default, so snapshots taken before the limit existed read back
    /// unchanged.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public decimal? MaxSlidingSashWidthMm { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public decimal? MaxSlidingSashHeightMm { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public decimal? MinShapedSashSideMm { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public decimal? MaxShapedSashSlopeDeg { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool ShapedSashLimitsVerified { get; init; }

    public IReadOnlyList<FrozenProfile> Profiles { get; init; } = [];
    public IReadOnlyList<FrozenRule> Rules { get; init; } = [];
}

public sealed record FrozenReinforcement
{
    public required string Code { get; init; }

    public required string Name { get; init; }

    public required decimal ThicknessMm { get; init; }

    public required decimal EndDeductionMm { get; init; }
}

/// <summary>A stored snapshot body that cannot be read back.</summary>
public sealed class FrozenCatalogFormatException(string message, Exception? inner) : Exception(message, inner);

/// <summary>Reads and writes a <see cref="FrozenCatalog"/> as JSON.</summary>
public static class FrozenCatalogSerializer
{
    /// <summary>
    /// Enums are written by name; the compact form keeps the stored text the comparison key of a
    /// snapshot.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters = { new JsonStringEnumConverter() }
    };

    public static string Serialize(FrozenCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(catalog);
        return JsonSerializer.Serialize(catalog, Options);
    }

    public static FrozenCatalog Deserialize(string json)
    {
        ArgumentNullException.ThrowIfNull(json);
        try
        {
            return JsonSerializer.Deserialize<FrozenCatalog>(json, Options)
                ?? throw new FrozenCatalogFormatException("Empty catalog snapshot.", null);
        }
        catch (JsonException exception)
        {
            throw new FrozenCatalogFormatException("Invalid catalog snapshot JSON.", exception);
        }
    }
}
