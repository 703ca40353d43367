namespace RalraRa.Core.Catalog.Import;

// Raw rows of CSV: everything is a string, normalization is in the importer. Row is the 1-based
// line number in the file (including the header line) — for binding validation errors.

public sealed record ProfileImportRow(
    int Row,
    string SystemCode,
    string Code,
    string Name,
    string Role,
    string FaceWidthMm,
    string DepthMm,
    string WeightKgPerM,
    string Price,
    string Currency,
    string PriceUnit,
    string ReinforcementCode,
    string IsDefault = ""); // optional; empty — default value

/// <summary>
/// Type says which kind of catalog item the Code refers to, and so which lookup is used to check
/// it.
/// </summary>
public sealed record PriceImportRow(
    int Row,
    string Type,
    string SystemCode,
    string Code,
    string Price,
    string Currency,
    string PriceUnit);

/// <summary>
/// FromMm and ToMm are kept as text and parsed by the importer, which also checks the range they
/// give.
/// </summary>
public sealed record GlazingImportRow(
    int Row,
    string SystemCode,
    string FromMm,
    string ToMm,
    string BeadCode,
    string InnerGasketCode,
    string OuterGasketCode);

/// <summary>Header columns of import files.</summary>
public static class CatalogImportColumns
{
    /// <summary>
    /// The order here matches the ProfileImportRow fields after Row; IsDefault comes last because
    /// the field is optional.
    /// </summary>
    public static IReadOnlyList<string> Profiles { get; } =
    [
        "SystemCode", "Code", "Name", "Role", "FaceWidthMm", "DepthMm", "WeightKgPerM",
        "Price", "Currency", "PriceUnit", "ReinforcementCode", "IsDefault",
    ];

    /// <summary>
    /// Column order matches GlazingImportRow after Row, so these names and the record fields must
    /// change together.
    /// </summary>
    public static IReadOnlyList<string> Glazing { get; } =
    [
        "SystemCode", "FromMm", "ToMm", "BeadCode", "InnerGasketCode", "OuterGasketCode",
    ];

    public static IReadOnlyList<string> Prices { get; } =
    [
        "Type", "SystemCode", "Code", "Price", "Currency", "PriceUnit",
    ];
}
