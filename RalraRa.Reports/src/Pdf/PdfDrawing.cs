using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using RalraRa.Reports.Bom;

namespace RalraRa.Reports.Pdf;

/// <summary>The sketch of an order position in a document box.</summary>
public static class PdfDrawing
{
    /// <summary>Fits the position's drawing, with its sizes and on request its field numbers, into the box,
    /// with the "view from inside" caption under it unless <paramref name="caption"/> is off. A position
    /// whose construction cannot be read gets a note in place of the drawing.</summary>
    public static void Position(IContainer container, PdfPosition position, BomText text, bool fieldNumbers = false, bool caption = true)
    {
        ArgumentNullException.ThrowIfNull(position);
        ArgumentNullException.ThrowIfNull(text);
        string? svg = position.Svg(fieldNumbers: fieldNumbers);
        container.Decoration(box =>
        {
            if (svg is null)
            {
                box.Content().AlignCenter().AlignMiddle().Text(text["Constructor_CannotDraw"])
                    .FontSize(PdfLayout.SmallFontSize).FontColor(PdfLayout.Muted);
            }
            else
            {
                box.Content().AlignCenter().AlignMiddle().Svg(svg).FitArea();
            }
            if (caption)
            {
                box.After().AlignCenter().Text(text["Pdf_ViewFromInside"]).FontSize(6.5f).FontColor(PdfLayout.Muted);
            }
        });
    }
}
