using RalraRa.Core.Catalog;
using RalraRa.Core.Pricing;

namespace RalraRa.Core.Catalog.Import;

/// <summary>
/// Parsed representation of one export profile line, shared by the
/// import and export paths.
///
/// <para>
/// Carries every field that lands on <see cref="Profile"/> in a
/// format‑plain primitive layout.
/// </para>
/// </summary>
/// <param name="SystemCode">Code of the profile system the profile binds to.</param>
/// <param name="Code">Stable profile code.</param>
/// <param name="Name">Human label.</param>
/// <param name="Role">Geometry/role taxonomy entry.</param>
/// <param name="FaceWidthMm">Face width in mm.</param>
/// <param name="DepthMm">Profile depth in mm.</param>
/// <param name="WeightKgPerM">Mass per metre in kg/m.</param>
/// <param name="Price">Per‑<paramref name="PriceUnit"/> price amount.</param>
/// <param name="Currency">Pricing currency.</param>
/// <param name="PriceUnit">Pricing unit.</param>
/// <param name="ReinforcementCode">Code of the reinforcement profile.</param>
/// <param name="IsDefault">Whether the profile is marked as default. Default: false.</param>
public sealed record ProfileExportRow(
    string SystemCode,
    string Code,
    string Name,
    ProfileRole Role,
    decimal FaceWidthMm,
    decimal DepthMm,
    decimal WeightKgPerM,
    decimal Price,
    Currency Currency,
    PriceUnit PriceUnit,
    string? ReinforcementCode,
    bool IsDefault = false);
