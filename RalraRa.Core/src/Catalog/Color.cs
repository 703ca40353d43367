/*
 * A catalog colour record with code, name, kind, percentage surcharge, optional preview hex text
 * and an archived flag.
 */
namespace RalraRa.Core.Catalog;

public class Color : ICatalogMaterial
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public ColorKind Kind { get; set; }
    public decimal SurchargePercent { get; set; }
    public string? PreviewHex { get; set; }
    public bool IsArchived { get; set; }
}
