// Stands in for QuestPDF (not served by any registry here): page sizes and the named colours
// that RalraRa.Reports uses.
using QuestPDF.Infrastructure;

namespace QuestPDF.Helpers;

public sealed record PageSize(float Width, float Height)
{
    public PageSize Landscape() => new(Math.Max(Width, Height), Math.Min(Width, Height));
    public PageSize Portrait() => new(Math.Min(Width, Height), Math.Max(Width, Height));
}

public static class PageSizes
{
    /// <summary>210 × 297 mm in points.</summary>
    public static PageSize A4 { get; } = new(595.28f, 841.89f);
}

public static class Colors
{
    public static readonly Color White = Color.FromHex("#FFFFFF");
    public static readonly Color Black = Color.FromHex("#000000");

    public static class Red
    {
        public static readonly Color Medium = Color.FromHex("#E53935");
    }
}
