using RalraRa.Core.Pricing;

namespace RalraRa.Core.Catalog.Import;

/// <summary>
/// A profile or a reinforcement in a <see cref="CatalogSnapshot"/>: everything the import
/// validator is allowed to know about one — its linear weight, the unit its price is
/// given in, and whether it is archived.
/// </summary>
public sealed record LinearItemInfo(
    decimal WeightKgPerM,
    PriceUnit PriceUnit,
    bool IsArchived = false);

/// <summary>
/// A hardware item in a <see cref="CatalogSnapshot"/>: its Kind, its Unit, the system it
/// belongs to (null for one the whole catalog uses), and whether it is archived.
/// </summary>
public sealed record HardwareInfo(
    HardwareKind Kind,
    HardwareUnit Unit,
    string? SystemCode,
    bool IsArchived = false);
