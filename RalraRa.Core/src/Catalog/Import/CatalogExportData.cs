using RalraRa.Core.Pricing;

namespace RalraRa.Core.Catalog.Import;

// A second ProfileExportRow (profile geometry columns) stood here; the export and the import use the
// one in ProfileExportRow.cs (role, sizes, price), so this copy stays out of the build.
#if false
/// <summary>
/// Одна строка выгрузки профилей (проектная геометрия для XLSX).
/// </summary>
public sealed record ProfileExportRow(
    string SystemCode,
    string Code,
    string Name,
    string? Section,
    string? GeoX,
    string? GeoY,
    string? ProfileType,
    string? RotationSection,
    decimal? FrameFormula,
    decimal? SashFormula,
    decimal? FixedSashOffsetB,
    decimal? SashOutsetA,
    decimal? ShtulpOffsetB,
    bool? IsNonstandard);
#endif

/// <summary>
/// Строка прайса в модели выгрузки (минимум полей для листа «Прайс»).
/// </summary>
public sealed record PriceExportRow(
    PriceTargetType Type,
    string SystemCode,
    string Code,
    string Name,
    decimal Price,
    Currency Currency,
    PriceUnit? PriceUnit);

/// <summary>
/// Строка справочника остекления (диапазон толщин + составные профили).
/// </summary>
public sealed record GlazingExportRow(
    string   SystemCode,
    decimal  FromMm,
    decimal  ToMm,
    string?  BeadCode,
    string?  InnerGasketCode,
    string?  OuterGasketCode);

/// <summary>
/// Набор данных для экспорта в XLSX: профили + прайс + справочник остекления.
/// </summary>
public sealed record CatalogExportData(
    IReadOnlyList<ProfileExportRow> Profiles,
    IReadOnlyList<PriceExportRow> Prices,
    IReadOnlyList<string> SystemCodes,
    IReadOnlyList<string> ReinforcementCodes,
    IReadOnlyList<GlazingExportRow>? Glazing = null);
