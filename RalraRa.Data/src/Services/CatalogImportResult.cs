/*
 * Counts reported by a catalog import; GlazingRows defaults to zero.
 */
namespace RalraRa.Data.Services;

public sealed record CatalogImportResult(int ProfilesAdded, int ProfilesUpdated, int PricesUpdated, int GlazingRows = 0);
