namespace RalraRa.Core.Catalog;

/// <summary>A hardware slot (system, kind) with usable lines but no ticked default;
/// <see cref="Used"/> is the line the rule picks there.</summary>
public sealed record MissingHardwareDefault(int? SystemId, HardwareKind Kind, Hardware Used);
