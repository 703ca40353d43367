using RalraRa.Core.Catalog.Import;

namespace RalraRa.Reports.Excel;

/// <summary>
/// The rows read from a catalogue workbook: the profiles, the prices, the import errors and the
/// glazing plates (the latter is optional).
/// </summary>
public sealed record CatalogWorkbookRows(
    IReadOnlyList<ProfileImportRow> Profiles,
    IReadOnlyList<PriceImportRow> Prices,
    IReadOnlyList<ImportError> Errors,
    IReadOnlyList<GlazingImportRow>? Glazing = null);
