/*
 * Draws a cut group's bars as stacked horizontal bands, one row per bar, with each band's length
 * proportional to the group's longest bar. Render creates fonts and paints once and hands them to
 * the private helpers. The helpers change the paints' colors and stroke widths, so each step sets
 * the color it needs before drawing. Each row draws the label, background, end trims, pieces,
 * remainder label and outline in that order, with later steps painting over earlier ones. Height
 * returns the canvas height that matches the rows Render lays out.
 */
using System.Globalization;
using SkiaSharp;
using RalraRa.Core.Cutting;

namespace RalraRa.Drawing;

/// <summary>
/// Zeichnet die Stäbe einer Zuschnittgruppe als Bänder mit Teilen,
/// Endabschnitten und Restlängen.
/// </summary>
public static class CuttingBarRenderer
{
    private static readonly SKColor PieceFill = new(0xDB, 0xEA, 0xFE);
    private static readonly SKColor PieceStroke = new(0x1D, 0x4E, 0xD8);
    private static readonly SKColor OffcutFill = new(0xDC, 0xFC, 0xE7);
    private static readonly SKColor OffcutStroke = new(0x15, 0x80, 0x3D);
    private static readonly SKColor WasteFill = new(0xE5, 0xE7, 0xEB);
    private static readonly SKColor TrimFill = new(0x9C, 0xA3, 0xAF);
    private static readonly SKColor TextColor = new(0x11, 0x18, 0x27);
    private static readonly SKColor MutedText = new(0x4B, 0x55, 0x63);
    private static readonly SKColor StockBadge = new(0xD9, 0x77, 0x06);

    /// <summary>
    /// Höhe des Zuschnittbandes für die angegebene Anzahl an Stäben (Skalierung wird
    /// beachtet).
    /// </summary>
    public static float Height(int barCount, CuttingDrawingOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        float scale = options.Scale;
        // Three bars with default options and scale 1 give 8·2 + 3·30 + 2·12 = 130, and scale 2
        // doubles this to 260; zero bars give 0.
        return barCount == 0
            ? 0f
            : (options.Padding * 2 +
               barCount * options.RowHeight
                + (barCount - 1) * options.RowGap) * scale;
    }

    /// <summary>
    /// Zeichnet das Zuschnittband vollständig in die Leinwand.
    /// </summary>
    public static void Render(
        SKCanvas canvas, float width, CutGroupResult group,
        CuttingDrawingOptions options,
        int highlightPiece = 0, int? onlyBar = null)
    {
        ArgumentNullException.ThrowIfNull(canvas);
        ArgumentNullException.ThrowIfNull(options);

        // The canvas is cleared before any early return, so an empty group, a too-narrow width or
        // a zero length still yields a blank white image.
        canvas.Clear(SKColors.White);
        if (group is null || group.Bars.Count == 0)
        {
            return;
        }

        float scale = options.Scale;
        float x0 = (options.Padding + options.LabelWidth) * scale;
        float x1 = width - options.Padding * scale;
        // The longest bar in the whole group sets the millimetre scale, even when onlyBar draws a
        // single bar, so shorter bars end before x1.
        float spanMm = (float)group.Bars.Max(static b => b.LengthMm);
        if (x1 - x0 < 20f || spanMm <= 0f)
        {
            return;
        }

        // A width of 1000 at scale 1 and a longest bar of 6000 mm give (992 − 118) / 6000 ≈ 0.146
        // px per mm.
        float pxPerMm = (x1 - x0) / spanMm;
        float trim = (float)group.Settings.BarEndTrimMm;
        using var font = new SKFont(SKTypeface.Default, 11f * scale);
        using var bold = new SKFont(SKTypeface.Default, 11f * scale)
        {
            Embolden = true,
        };
        using var text = new SKPaint { Color = TextColor, IsAntialias = true };
        using var muted = new SKPaint { Color = MutedText, IsAntialias = true };
        using var fill = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true };
        using var stroke = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1f * scale,
            IsAntialias = true,
        };

        float y = options.Padding * scale;
        // With onlyBar null every bar is drawn; otherwise only the bar with that number is drawn,
        // in the first row, and no row is drawn if none matches.
        foreach (CutBar bar in group.Bars.Where(
            b => onlyBar is not { } n || b.Number == n))
        {
            float height = options.RowHeight * scale;
            var barRect = new SKRect(x0, y, x0 + (float)bar.LengthMm * pxPerMm, y + height);
            DrawLabel(canvas, bar, options, y, height, bold, font, text, muted, fill);

            // The whole bar is first filled as offcut when cutting leaves a new offcut, and as
            // waste otherwise. Trims and pieces then cover their parts, so whatever stays visible,
            // such as the remainder, keeps this color.
            fill.Color = bar.NewOffcutLengthMm is not null ? OffcutFill : WasteFill;
            canvas.DrawRect(barRect, fill);
            DrawTrim(canvas, new SKRect(barRect.Left, y,
                barRect.Left + trim * pxPerMm, y + height), fill, stroke, scale);
            DrawTrim(canvas, new SKRect(barRect.Right - trim * pxPerMm, y,
                barRect.Right, y + height), fill, stroke, scale);

            foreach (PlacedPiece placed in bar.Pieces)
            {
                float pieceLeft = barRect.Left + (float)placed.PositionMm * pxPerMm;
                float pieceRight = pieceLeft + (float)placed.Piece.LengthMm * pxPerMm;
                DrawPiece(canvas, placed,
                    new SKRect(pieceLeft, y, pieceRight, y + height),
                    placed.Number == highlightPiece, bold, font, text, fill,
                    stroke, scale);
            }

            DrawRemainder(
                canvas, bar, barRect.Left, barRect.Right, y, height, trim, pxPerMm,
                font, text, muted);

            // DrawTrim and DrawPiece leave the shared stroke white or blue and possibly 2·scale
            // wide, so it is reset before the outline. The outline is drawn last so that it stays
            // on top.
            stroke.Color = MutedText;
            stroke.StrokeWidth = 1f * scale;
            canvas.DrawRect(barRect, stroke);

            y += (options.RowHeight + options.RowGap) * scale;
        }
    }

    /// <summary>
    /// Zeichnet Nummer und Länge des Stabes links neben dem Band; Reststücke
    /// erhalten eine Markierung.
    /// </summary>
    private static void DrawLabel(
        SKCanvas canvas, CutBar bar, CuttingDrawingOptions options,
        float y, float height, SKFont bold, SKFont font, SKPaint text,
        SKPaint muted, SKPaint fill)
    {
        float scale = options.Scale;
        float labelX = options.Padding * scale;
        canvas.DrawText($"#{bar.Number}", labelX,
            y + height / 2f - 2f * scale, SKTextAlign.Left, bold, text);
        canvas.DrawText(Mm(bar.LengthMm), labelX, y + height - 3f * scale,
            SKTextAlign.Left, font, muted);

        if (bar.IsOffcut)
        {
            fill.Color = StockBadge;
            // The offcut marker sits 16·scale left of the label column's right edge: x = 8 + 110 −
            // 16 = 102 at scale 1 with default options.
            float cx = labelX + options.LabelWidth * scale - 16f * scale;
            canvas.DrawCircle(cx, y + height / 2f, 6f * scale, fill);
        }
    }

    /// <summary>
    /// Zeichnet den abzusägenden Teil am Anfang / Ende des Stabes.
    /// </summary>
    private static void DrawTrim(
        SKCanvas canvas, SKRect rect, SKPaint fill, SKPaint stroke,
        float scale)
    {
        // A trim narrower than half a pixel, including a zero trim setting, draws nothing.
        if (rect.Width <= 0.5f)
        {
            return;
        }

        fill.Color = TrimFill;
        canvas.DrawRect(rect, fill);

        // Schräg schraffiert — im schwarz-weiß-Ausdruck gut zu erkennen.
        stroke.Color = SKColors.White;
        stroke.StrokeWidth = 1f * scale;

        canvas.Save();
        canvas.ClipRect(rect);
        // Lines start one rect height left of the rect so the 45° diagonals also cover its
        // lower-left corner. The clip set above trims them to the rect, and Restore removes the
        // clip again.
        for (float x = rect.Left - rect.Height; x < rect.Right; x += 4f * scale)
        {
            canvas.DrawLine(x, rect.Bottom, x + rect.Height, rect.Top, stroke);
        }

        canvas.Restore();
    }

    /// <summary>
    /// Zeichnet ein Teil gemäß seinen Schnittwinkeln mit Nummer und Länge. Ein zu
    /// schmales Teil wird nur mit der Nummer beschriftet.
    /// </summary>
    private static void DrawPiece(
        SKCanvas canvas, PlacedPiece placed, SKRect r, bool highlight,
        SKFont bold, SKFont font, SKPaint text, SKPaint fill,
        SKPaint stroke, float scale)
    {
        // The slant depth is capped by both height and width: height 30 and width 200 give min(18,
        // 50) = 18, while a 40 px wide piece gives 10.
        float cut = Math.Min(r.Height * 0.6f, r.Width * 0.25f);
        // Only an angle of exactly 90° keeps that end square; any other angle gets the same slant
        // regardless of its degree value.
        float startCut = placed.Piece.AngleStartDeg == 90m ? 0f : cut;
        float endCut = placed.Piece.AngleEndDeg == 90m ? 0f : cut;
        using var path = new SKPathBuilder();
        path.AddPoly(new SKPoint[]
        {
            new(r.Left, r.Bottom),
            new(r.Right, r.Bottom),
            new(r.Right - endCut, r.Top),
            new(r.Left + startCut, r.Top),
        }, close: true);
        SKPath skPath = path.Detach();
        try
        {
            fill.Color = highlight ? new SKColor(0xFD, 0xE6, 0x8A) : PieceFill;
            canvas.DrawPath(skPath, fill);
            stroke.Color = PieceStroke;
            stroke.StrokeWidth = (highlight ? 2f : 1f) * scale;
            canvas.DrawPath(skPath, stroke);

            string num = placed.Number.ToString(CultureInfo.InvariantCulture);
            string full = $"{num} · {Mm(placed.Piece.LengthMm)}";
            float y = r.MidY + font.Size / 3f;
            // Number and length are shown when they fit with an 8·scale margin. Otherwise the
            // number alone is shown if it fits with a 4·scale margin, and if not, the piece gets
            // no label.
            if (font.MeasureText(full) + 8f * scale <= r.Width)
            {
                canvas.DrawText(full, r.MidX, y, SKTextAlign.Center, bold, text);
            }
            else
            {
                if (bold.MeasureText(num) + 4f * scale <= r.Width)
                {
                    canvas.DrawText(num, r.MidX, y, SKTextAlign.Center, bold, text);
                }
            }
        }
        finally
        {
            skPath.Dispose();
        }
    }

    /// <summary>
    /// Beschriftet die Restlänge zwischen dem letzten Teil und dem Stabende.
    /// Neue Reststücke werden farbig hervorgehoben.
    /// </summary>
    private static void DrawRemainder(
        SKCanvas canvas, CutBar bar, float x0, float x1, float y,
        float height, float trim, float pxPerMm,
        SKFont font, SKPaint text, SKPaint muted)
    {
        // The remainder starts at the end of the last listed piece, or after the leading trim when
        // the bar has no pieces, and ends before the trailing trim.
        float remainderStart = bar.Pieces.Count == 0
            ? x0 + trim * pxPerMm
            : x0 + (float)(bar.Pieces[^1].PositionMm
                       + bar.Pieces[^1].Piece.LengthMm) * pxPerMm;
        float remainderEnd = x1 - trim * pxPerMm;
        // The text shows the bar's stored RemainderMm, while the measured gap only decides whether
        // the label fits.
        string label = Mm(bar.RemainderMm);
        if (remainderEnd - remainderStart >= font.MeasureText(label) + 6f)
        {
            SKPaint paint = bar.NewOffcutLengthMm is not null ? text : muted;
            paint.Color = bar.NewOffcutLengthMm is not null ? OffcutStroke : MutedText;
            canvas.DrawText(label, (remainderStart + remainderEnd) / 2f,
                y + height / 2f + font.Size / 3f, SKTextAlign.Center,
                font, paint);
            // Both shared paints are restored to their default colors because later rows use them
            // again for labels and pieces.
            text.Color = TextColor;
            muted.Color = MutedText;
        }
    }

    /// <summary>
    /// Formats with invariant culture and at most one decimal: 1234.56 becomes 1234.6 and 1200
    /// stays 1200.
    /// </summary>
    private static string Mm(decimal value)
        => value.ToString("0.#", CultureInfo.InvariantCulture);
}
