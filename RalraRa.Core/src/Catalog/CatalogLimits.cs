/*
 * Constant upper bounds for catalog text lengths, dimensions in millimetres, track count and
 * price, all kept in one class.
 */
namespace RalraRa.Core.Catalog;

public static class CatalogLimits
{
    public const int CodeMaxLength = 50;
    public const int NameMaxLength = 200;
    public const int ShortTextMaxLength = 100;
    public const int NoteMaxLength = 500;
    public const int LongTextMaxLength = 4000;
    public const decimal MaxDimensionMm = 1000m;
    public const decimal MaxTrackCount = 6m;
    public const decimal MaxPrice = 1000000m;
}
