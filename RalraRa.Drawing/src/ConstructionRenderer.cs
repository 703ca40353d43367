/*
 * Draws a window or curtain-wall construction, held as millimetre geometry, onto a SkiaSharp
 * canvas and returns the layout used for the drawing. Render builds that layout once and passes it
 * to every helper, which converts each shape through it, so all parts share one scale and origin.
 * Depth comes only from painting order: glass, then sashes whose opening symbol is dashed in this
 * view, then frame or curtain-wall members, then the remaining sashes and handles, then overlays.
 * Each paint and font is created per call and disposed by a using declaration. Stroke widths, font
 * sizes and offsets are multiplied by options.Scale.
 */
using System.Globalization;
using RalraRa.Core.Constructions;
using RalraRa.Core.Geometry;
using SkiaSharp;

namespace RalraRa.Drawing;

/// <summary>
/// Renders <see cref="ConstructionGeometry"/> to a SkiaSharp canvas: glass, sashes, frame or
/// curtain wall with its dividers, handles, then the selection highlight, field numbers,
/// dimension chains and an optional watermark.
/// </summary>
public static class ConstructionRenderer
{
    /// <summary>
    /// Throws ArgumentNullException for a null canvas, geometry or options, then returns the same
    /// layout every helper converted coordinates with.
    /// </summary>
    public static ConstructionLayout Render(SKCanvas canvas, SKSize size, ConstructionGeometry geometry,
        DrawingOptions options)
    {
        ArgumentNullException.ThrowIfNull(canvas);
        ArgumentNullException.ThrowIfNull(geometry);
        ArgumentNullException.ThrowIfNull(options);

        ConstructionLayout layout = ConstructionLayout.Create(geometry, size, options);
        DrawingPalette palette = options.Palette;
        // s multiplies every pixel size below; with s = 2 the outline stroke is 2.4 px instead of
        // 1.2 px.
        float s = options.Scale;

        canvas.Clear(palette.Background);
        using var outline = Stroke(palette.Outline, 1.2f * s);
        // A null or unparseable profile colour falls back to white; this one paint fills frame,
        // sashes, dividers and curtain members alike.
        using var material = ParseColor(options.ProfileColorHex) is { } c ? Fill(c) : Fill(SKColors.White);
        using var glass = Fill(palette.Glass);

        // glass first, so every frame and sash member lands on top of it
        foreach (FieldGeometry field in geometry.Fields)
        {
            foreach (PaneGeometry pane in field.Panes)
            {
                // A shaped pane is filled as its polygon; otherwise the rectangular glass area is
                // used.
                if (pane.GlassShape is { } shape)
                    DrawPolygon(canvas, layout.ToPixels(shape), glass, outline);
                else
                    DrawRect(canvas, layout.ToPixels(pane.Glass), glass, outline);
            }
        }

        // sashes seen from the far side go behind the frame, the others in front of it
        DrawSashes(canvas, layout, behind: true, material, outline);

        // A curtain wall takes the place of the frame, so in that case the frame and the non-stulp
        // dividers are not drawn at all.
        if (geometry.CurtainWall is { } wall)
        {
            DrawCurtainWall(canvas, layout, wall, material, outline);
        }
        else
        {
            DrawFrame(canvas, layout, material, outline);
            // Stulps are left out here because DrawSashes draws them with their sash.
            foreach (DividerGeometry divider in geometry.Dividers.Where(d => !d.IsStulp))
                DrawFace(canvas, layout, divider, material, outline);
        }
        // Second pass: sashes whose symbol is solid in this view, painted over the frame.
        DrawSashes(canvas, layout, behind: false, material, outline);
        // Handles come after both sash passes so no sash can cover them; DrawHandle may still skip
        // a field.
        foreach (FieldGeometry field in geometry.Fields.Where(f => f.Sash is not null))
            DrawHandle(canvas, layout, field, outline, s);

        // Overlays are painted after the whole construction so they sit on top, with the watermark
        // last over everything.
        if (options.SelectedNodeId is { } selected)
            DrawSelection(canvas, layout, selected, palette, s);
        if (options.ShowFieldNumbers)
            DrawFieldNumbers(canvas, layout, palette, s);
        if (options.ShowDimensions)
            DrawDimensions(canvas, layout, palette, s);
        // A null, empty or whitespace-only watermark draws nothing.
        if (!string.IsNullOrWhiteSpace(options.Watermark))
            DrawWatermark(canvas, size, options.Watermark!, palette);
        return layout;
    }

    // one pass of sashes: those whose opening symbol is dashed in this view when drawing behind,
    // the rest when drawing in front; a shaped sash is filled as mitred bands between its contours
    private static void DrawSashes(SKCanvas canvas, ConstructionLayout layout, bool behind,
        SKPaint fill, SKPaint outline)
    {
        ConstructionGeometry geometry = layout.Geometry;
        DrawingOptions options = layout.Options;
        // A sash is on this side when its dashed state equals the pass flag, so the behind pass
        // takes dashed sashes and the front pass the others, and each sash is drawn in exactly one
        // pass.
        bool OnThisSide(FieldNode field) => OpeningSymbols.IsDashed(field.Direction, options.View) == behind;

        foreach (FieldGeometry field in geometry.Fields.Where(f => f.Sash is not null && OnThisSide(f.Field)))
        {
            // Both contours are needed for the shaped path; if either is missing the rectangular
            // sash is drawn instead.
            if (field.Sash!.OuterShape is { } outer && field.Sash.LightShape is { } light)
            {
                DrawMitredPolygon(canvas, layout.ToPixels(outer), layout.ToPixels(light), fill, outline);
            }
            else
            {
                // Passing default gives a null threshold position, so all four corners are mitred.
                DrawMitredMember(canvas, layout.ToPixels(field.Sash!.Outer), layout.ToPixels(field.Sash.Light),
                    default, fill, outline);
            }
            // the sash's own dividers
            foreach (DividerGeometry divider in geometry.SashDividers.Where(d => d.SashField.Id == field.Field.Id))
                DrawFace(canvas, layout, divider, fill, outline);
            // Opening symbols are drawn after the sash body and its dividers so their lines stay
            // visible.
            DrawSymbols(canvas, layout, field, options.Palette, options.Scale);
        }

        // stulps go with the sash on their first side; without a field there they are drawn in
        // front. A centre line marks the meeting of the two sashes.
        foreach (DividerGeometry divider in geometry.Dividers.Where(d => d.IsStulp
            && (d.Split.First is FieldNode first ? OnThisSide(first) : !behind)))
        {
            // Reached for a stulp whose first field lies on this side; a stulp with no first field
            // matches only the front pass, where behind is false.
            SKRect r = layout.ToPixels(divider.Face);
            DrawRect(canvas, r, fill, outline);
            // The centre line runs at the face's horizontal midpoint from its top to its bottom.
            canvas.DrawLine(r.MidX, r.Top, r.MidX, r.Bottom, outline);
        }
    }

    private static void DrawCurtainWall(SKCanvas canvas, ConstructionLayout layout, CurtainWallGeometry wall,
        SKPaint fill, SKPaint outline)
    {
        // Transoms are drawn first and mullions after them, so mullions overlap transoms where
        // they cross.
        foreach (CurtainMember member in wall.Transoms.Concat(wall.Mullions))
            DrawRect(canvas, layout.ToPixels(member.Face), fill, outline);
        // Vent frames inside the wall are drawn as rectangular rings with mitres at all four
        // corners.
        foreach (FieldGeometry field in layout.Geometry.Fields.Where(f => f.VentFrame is not null))
            DrawMitredMember(canvas, layout.ToPixels(field.VentFrame!.Outer),
                layout.ToPixels(field.VentFrame.Light), default, fill, outline);
    }

    private static void DrawFrame(SKCanvas canvas, ConstructionLayout layout, SKPaint fill, SKPaint outline)
    {
        // Both contours must be present for the shaped drawing; otherwise the rectangular outer
        // and inner rects are used.
        FrameGeometry frame = layout.Geometry.Frame;
        // a shaped frame is drawn as bands between its outer and inner contours
        if (frame.OuterShape is { } outerShape && frame.InnerShape is { } innerShape)
        {
            DrawMitredPolygon(canvas, layout.ToPixels(outerShape), layout.ToPixels(innerShape), fill, outline);
            return;
        }
        SKRect outer = layout.ToPixels(frame.Outer);
        SKRect inner = layout.ToPixels(frame.Inner);
        // Only whether a value is passed matters to DrawMitredMember: a threshold switches it to
        // stiles running down to the outer bottom with a threshold between them.
        DrawMitredMember(canvas, outer, inner,
            frame.Threshold is not null ? inner.Bottom : null, fill, outline);
    }

    /// <summary>
    /// Equal vertex counts are taken to mean that vertex i of the outer contour matches vertex i of
    /// the inner one.
    /// </summary>
    private static void DrawMitredPolygon(SKCanvas canvas, SKPoint[] outer, SKPoint[] inner,
        SKPaint fill, SKPaint outline)
    {
        // matching contours: one quadrilateral band per side
        if (outer.Length == inner.Length)
        {
            for (int i = 0; i < outer.Length; i++)
            {
                // The modulo closes the ring: with four vertices the last band joins vertex 3 back
                // to vertex 0.
                int next = (i + 1) % outer.Length;
                DrawPolygon(canvas, [outer[i], outer[next], inner[next], inner[i]], fill, outline);
            }
            return;
        }
        // irregular outline: annulus between the outer and inner contours, one even-odd path so
        // the hole shows the glass behind it
        using SKPathBuilder builder = new();
        builder.AddPoly(outer, close: true);
        builder.AddPoly(inner, close: true);
        using SKPath path = builder.Detach();
        // With even-odd filling the area inside the inner contour is covered twice and therefore
        // stays unfilled.
        path.FillType = SKPathFillType.EvenOdd;
        canvas.DrawPath(path, fill);
        // Stroking the same path outlines both contours.
        canvas.DrawPath(path, outline);
    }

    private static void DrawPolygon(SKCanvas canvas, SKPoint[] points, SKPaint fill, SKPaint stroke)
    {
        // Fewer than three points cannot enclose an area, so nothing is drawn and no error is
        // raised.
        if (points.Length < 3)
            return;
        using SKPathBuilder builder = new();
        builder.AddPoly(points, close: true);
        using SKPath path = builder.Detach();
        // Fill before stroke so the outline is not painted over.
        canvas.DrawPath(path, fill);
        canvas.DrawPath(path, stroke);
    }

    // dividers follow their own geometry: a shaped divider is drawn as its polygon,
    // otherwise as the axis-aligned face
    private static void DrawFace(SKCanvas canvas, ConstructionLayout layout, DividerGeometry divider,
        SKPaint fill, SKPaint outline)
    {
        // A shaped divider is drawn only as its polygon; the rectangle is used when no shape
        // exists.
        if (divider.FaceShape is { } shape)
        {
            DrawPolygon(canvas, layout.ToPixels(shape), fill, outline);
            return;
        }
        DrawRect(canvas, layout.ToPixels(divider.Face), fill, outline);
    }

    // a rectangular member ring drawn as bands: mitred at all four corners, or, with a
    // threshold, stiles that run down to the outer bottom and a threshold between them
    private static void DrawMitredMember(SKCanvas canvas, SKRect outer, SKRect inner, float? buttBottomY,
        SKPaint fill, SKPaint outline)
    {
        // Corner points named o for outer and i for inner, then Tl, Tr, Br, Bl for top-left,
        // top-right, bottom-right and bottom-left.
        SKPoint oTl = new(outer.Left, outer.Top), oTr = new(outer.Right, outer.Top);
        SKPoint oBr = new(outer.Right, outer.Bottom), oBl = new(outer.Left, outer.Bottom);
        SKPoint iTl = new(inner.Left, inner.Top), iTr = new(inner.Right, inner.Top);
        SKPoint iBr = new(inner.Right, inner.Bottom), iBl = new(inner.Left, inner.Bottom);

        // top rail: full quad
        DrawPolygon(canvas, [oTl, oTr, iTr, iTl], fill, outline);
        // Without a threshold every side is a trapezoid that meets its neighbours on a diagonal
        // mitre.
        if (buttBottomY is null)
        {
            DrawPolygon(canvas, [oTr, oBr, iBr, iTr], fill, outline);                       // right stile
            DrawPolygon(canvas, [oBr, oBl, iBl, iBr], fill, outline);                       // sill
            DrawPolygon(canvas, [oBl, oTl, iTl, iBl], fill, outline);                       // left stile
            return;
        }

        // With a threshold each stile is cut square at the outer bottom along the inner edge's x,
        // so the lower corners are butt joints, not mitres.
        DrawPolygon(canvas, [oTr, oBr, new SKPoint(inner.Right, outer.Bottom), iTr], fill, outline);  // right stile
        DrawPolygon(canvas, [oTl, iTl, new SKPoint(inner.Left, outer.Bottom), oBl], fill, outline);   // left stile
        // The threshold spans the inner width, from the inner bottom down to the outer bottom,
        // between the two stiles.
        DrawPolygon(canvas, [new SKPoint(inner.Left, iBl.Y), new SKPoint(inner.Right, iBr.Y),
            new SKPoint(inner.Right, outer.Bottom), new SKPoint(inner.Left, outer.Bottom)], fill, outline);     // threshold
    }

    /// <summary>
    /// Symbol lines arrive in millimetres, and each endpoint is converted separately.
    /// </summary>
    private static void DrawSymbols(SKCanvas canvas, ConstructionLayout layout,
        FieldGeometry field, DrawingPalette palette, float s)
    {
        using SKPaint stroke = Stroke(palette.Symbol, 1f * s);
        if (OpeningSymbols.IsDashed(field.Field.Direction, layout.Options.View))
            stroke.PathEffect = SKPathEffect.CreateDash([8 * s, 5 * s], 0);
        foreach (LineMm l in OpeningSymbols.Lines(field))
            canvas.DrawLine(layout.ToPixels(l.X1, l.Y1), layout.ToPixels(l.X2, l.Y2), stroke);
    }

    private static void DrawHandle(SKCanvas canvas, ConstructionLayout layout, FieldGeometry field,
        SKPaint outline, float s)
    {
        // Skipped when the handle is hidden in this view or when Handle gives no position to match
        // the pattern.
        if (!OpeningSymbols.IsHandleVisible(field.Field, layout.Options.View)
            || OpeningSymbols.Handle(field, layout.Options.HandleHeights) is not (var cx, var cy, var horizontal))
            return;
        SKPoint c = layout.ToPixels(cx, cy);
        // The size tracks the drawing scale but has a pixel floor: at 0.05 px/mm and s = 1, 120 mm
        // is 6 px, so the length stays 10 px and the width 3 px.
        float length = Math.Max(10 * s, 120 * layout.PixelsPerMm);
        float width = Math.Max(3 * s, 18 * layout.PixelsPerMm);
        // For a horizontal handle the long side runs along x; otherwise along y.
        SKRect body = horizontal
            ? SKRect.Create(c.X - length / 2, c.Y - width / 2, length, width)
            : SKRect.Create(c.X - width / 2, c.Y - length / 2, width, length);
        using SKPaint fill = Fill(HandleColor(ParseColor(layout.Options.ProfileColorHex) ?? SKColors.White,
            outline.Color));
        // A corner radius of half the width gives fully rounded ends.
        canvas.DrawRoundRect(body, width / 2, width / 2, fill);
        using SKPaint stroke = Stroke(outline.Color, Math.Max(0.8f, 0.8f * s));
        canvas.DrawRoundRect(body, width / 2, width / 2, stroke);
    }

    /// <summary>
    /// Returns the fixed light grey for a dark profile and the given dark colour for any other.
    /// </summary>
    public static SKColor HandleColor(SKColor profile, SKColor dark) =>
        IsDark(profile) ? new SKColor(242, 242, 242) : dark;

    /// <summary>
    /// Computes sRGB relative luminance: each channel is linearised and weighted
    /// 0.2126/0.7152/0.0722. Mid grey (128,128,128) linearises to about 0.216, below 0.25, so it
    /// counts as dark; white gives 1.0 and does not.
    /// </summary>
    public static bool IsDark(SKColor color)
    {
        static double Channel(byte value)
        {
            double c = value / 255.0;
            return c <= 0.03928 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
        }
        return 0.2126 * Channel(color.Red) + 0.7152 * Channel(color.Green)
               + 0.0722 * Channel(color.Blue) < 0.25;
    }

    /// <summary>
    /// Shaped outlines are tried first: a divider's face shape, or for a field its sash outer shape
    /// when it has a sash, else its light shape. Otherwise it falls back to rectangles in the order
    /// divider face, pane light, sash outer, field light. An id matching nothing draws nothing.
    /// </summary>
    private static void DrawSelection(SKCanvas canvas, ConstructionLayout layout, Guid id,
        DrawingPalette palette, float s)
    {
        ConstructionGeometry geometry = layout.Geometry;
        PolygonMm? shape = geometry.Divider(id)?.FaceShape;
        if (shape is null && geometry.Field(id) is { } selectedField)
            shape = selectedField.Sash is { } sash ? sash.OuterShape : selectedField.LightShape;
        if (shape is not null)
        {
            using SKPaint fill = Fill(palette.Selection.WithAlpha(48));
            using SKPaint stroke = Stroke(palette.Selection, 2.5f * s);
            DrawPolygon(canvas, layout.ToPixels(shape), fill, stroke);
            return;
        }
        RectMm? r = geometry.Divider(id)?.Face
            ?? geometry.Pane(id)?.Light
            ?? geometry.Field(id)?.Sash?.Outer ?? geometry.Field(id)?.Light;
        if (r is not { } rect)
            return;
        using SKPaint fill2 = Fill(palette.Selection.WithAlpha(48));
        using SKPaint stroke2 = Stroke(palette.Selection, 2.5f * s);
        DrawRect(canvas, layout.ToPixels(rect), fill2, stroke2);
    }

    private static void DrawFieldNumbers(SKCanvas canvas, ConstructionLayout layout,
        DrawingPalette palette, float s)
    {
        using SKPaint chip = Fill(SKColors.White);
        using SKPaint edge = Stroke(palette.Dimension, 1.2f * s);
        using SKPaint ink = Fill(palette.Dimension);
        using SKFont label = new(SKTypeface.Default, 11f * s, 1, 0) { Embolden = true };
        float marker = 9f * s;
        // each pane is tagged with its field's number, followed by the pane's own number where
        // it has one (field 2, pane 1 -> 2.1)
        int fieldNumber = 0;
        // Fields are numbered from 1 in geometry order, and the counter also advances for fields
        // whose tags are all skipped, so the numbers do not shift.
        foreach (FieldGeometry field in layout.Geometry.Fields)
        {
            fieldNumber++;
            foreach (PaneGeometry pane in field.Panes)
            {
                // Uses whichever of light and glass is narrower; Standardized orders the edges so
                // Width and Height are not negative.
                SKRect r = layout.ToPixels(pane.Glass.Width > pane.Light.Width ? pane.Light : pane.Glass).Standardized;
                // A pane with its own number needs the wider tag for text such as "2.1".
                float halfWidth = pane.Number is not null ? marker * 1.5f : marker;
                // Tags that do not fit are skipped: at s = 1 the marker is 9 px, so a plain tag
                // needs a 27 × 27 px pane and a numbered one needs a width of 40.5 px.
                if (r.Width < 3 * halfWidth || r.Height < 3 * marker)
                    continue;
                // The tag centre is inset from the top-left corner by its half size plus 4·s.
                SKPoint c = new(r.Left + halfWidth + 4 * s, r.Top + marker + 4 * s);
                if (pane.LightShape is not null)
                    c.Y = r.Bottom - marker - 4 * s;      // shaped pane: tag near its bottom edge
                SKRect tag = SKRect.Create(c.X - halfWidth, c.Y - marker, halfWidth * 2, marker * 2);
                // A radius equal to half the tag height gives a pill shape.
                canvas.DrawRoundRect(tag, marker, marker, chip);
                canvas.DrawRoundRect(tag, marker, marker, edge);
                string text = pane.Number is not { } part
                    ? fieldNumber.ToString(CultureInfo.InvariantCulture)
                    : $"{fieldNumber}.{part}";
                // Moving the baseline down by a third of the font size roughly centres the text
                // vertically on the tag.
                canvas.DrawText(text, c.X, c.Y + label.Size / 3, SKTextAlign.Center, label, ink);
            }
        }
    }

    private static void DrawDimensions(SKCanvas canvas, ConstructionLayout layout,
        DrawingPalette palette, float s)
    {
        using SKPaint line = Stroke(palette.Dimension, 1f * s);
        using SKPaint text = Fill(palette.Dimension);
        using SKFont font = new(SKTypeface.Default, 12f * s, 1, 0);
        // Chains sit outside the frame rectangle: horizontal ones above it and vertical ones to
        // its left.
        SKRect f = layout.FrameRect;
        // per side: the detailed chain where it has more than the overall span (always for a
        // curtain wall), then the overall dimension; chains stack outward, nearest the frame first
        bool isCurtainWall = layout.Geometry.CurtainWall is not null;
        // A chain of more than two points has intermediate divisions: [0, 800, 1600] draws 800 |
        // 800 at level 0 and the overall 1600 at level 1. A bare [0, W] chain is drawn once,
        // except for a curtain wall, where it appears on both levels.
        IReadOnlyList<decimal>[] topChains = layout.HorizontalChain.Count > 2 || isCurtainWall
            ? [layout.HorizontalChain, [0, layout.WidthMm]] : [[0, layout.WidthMm]];
        for (int level = 0; level < topChains.Length; level++)
        {
            // Each level sits one spacing further from the frame, upward on the top side.
            float baseline = f.Top - (ConstructionLayout.DimensionOffset + ConstructionLayout.DimensionSpacing * level) * s;
            DrawChain(canvas, layout, topChains[level], baseline, horizontal: true, line, text, font, s);
        }
        IReadOnlyList<decimal>[] sideChains = layout.VerticalChain.Count > 2 || isCurtainWall
            ? [layout.VerticalChain, [0, layout.HeightMm]] : [[0, layout.HeightMm]];
        for (int level = 0; level < sideChains.Length; level++)
        {
            // Vertical chains stack leftward from the frame in the same way.
            float baseline = f.Left - (ConstructionLayout.DimensionOffset + ConstructionLayout.DimensionSpacing * level) * s;
            DrawChain(canvas, layout, sideChains[level], baseline, horizontal: false, line, text, font, s);
        }

        // shaped frame: dimension its slanted sides along the slope and label its corner angles
        if (layout.Geometry.Frame.OuterShape is { } shape)
            DrawShapeDimensions(canvas, layout, shape, sideChains.Length, line, text, font, s);
    }

    // shaped silhouettes: vertical sides above the floor get their own height dimension,
    // slanted sides an aligned one, and every corner that is neither square nor straight
    // is labelled with its interior angle
    private static void DrawShapeDimensions(SKCanvas canvas, ConstructionLayout layout,
        PolygonMm shape, int leftLevels, SKPaint line, SKPaint text, SKFont font, float s)
    {
        SKRect f = layout.FrameRect;
        // Edges lying at HeightMm are treated as the floor, and vertical sides are measured down
        // to it.
        decimal floor = layout.HeightMm;
        for (int i = 0; i < shape.Count; i++)
        {
            PointMm a = shape[i], b = shape[i + 1];
            // A vertical edge is measured from its higher end all the way to the floor, whatever
            // its lower end is.
            if (a.X == b.X)
            {
                // a vertical side: on the left it goes beyond the existing chains, on the right
                // into the first lane beside the frame
                decimal top = Math.Min(a.Y, b.Y);
                float px = layout.ToPixels(a.X, 0).X;
                // The side is assigned to whichever frame edge its x is nearer to.
                bool onLeft = Math.Abs(px - f.Left) < Math.Abs(px - f.Right);
                float lane = onLeft ? f.Left - (ConstructionLayout.DimensionOffset + ConstructionLayout.DimensionSpacing * leftLevels) * s : f.Right + ConstructionLayout.DimensionOffset * s;
                // a left side reaching the top is already covered by the overall height
                if (!onLeft || top != 0)
                    DrawSide(canvas, layout, a.X, top, floor, lane, onLeft, line, text, font, s);
            }
            else if (a.Y != floor || b.Y != floor)
            {
                // The label is the edge length rounded to 0.1 mm.
                DrawAligned(canvas, layout.ToPixels(a.X, a.Y), layout.ToPixels(b.X, b.Y),
                    Format(Math.Round(shape.EdgeLength(i), 1)), f, line, text, font, s);
            }
        }
        using SKFont small = new(SKTypeface.Default, 10f * s, 1, 0);
        SKPoint[] corners = layout.ToPixels(shape);
        for (int i = 0; i < shape.Count; i++)
        {
            decimal angle = shape.InteriorAngleDeg(i);
            // Corners within 0.05° of 90° or 180° are not labelled.
            if (Math.Abs(angle - 90m) < 0.05m || Math.Abs(angle - 180m) < 0.05m)
                continue;
            // The neighbouring corners are taken with wrap-around, so corner 0 pairs with the last
            // corner.
            SKPoint a = corners[(i - 1 + corners.Length) % corners.Length], c = corners[i], n = corners[(i + 1) % corners.Length];
            SKPoint p1 = Normalize(a - c), p2 = Normalize(n - c);
            // The sum of the two unit edge directions points along the bisector of the angle
            // between them.
            SKPoint bisector = Normalize(new SKPoint(p1.X + p2.X, p1.Y + p2.Y));
            // a tight corner would place the label inside the profile: clear it
            float reach = (float)layout.Geometry.Frame.Profile.FaceWidthMm * layout.PixelsPerMm
                / MathF.Max(0.2f, MathF.Sin((float)angle * MathF.PI / 360)) + 14 * s;
            // The angle is shown rounded to whole degrees.
            canvas.DrawText($"{Math.Round(angle, 0)}°", c.X + bisector.X * reach,
                c.Y + bisector.Y * reach + small.Size / 3, SKTextAlign.Center, small, text);
        }
    }

    /// <summary>
    /// A zero vector is returned unchanged, which avoids dividing by a zero length.
    /// </summary>
    private static SKPoint Normalize(SKPoint p) =>
        p.X == 0 && p.Y == 0 ? p
            : new SKPoint(p.X / MathF.Sqrt(p.X * p.X + p.Y * p.Y), p.Y / MathF.Sqrt(p.X * p.X + p.Y * p.Y));

    // a vertical dimension for one side: extension lines back to the side, tick marks and a
    // label rotated along the dimension line
    private static void DrawSide(SKCanvas canvas, ConstructionLayout layout, decimal x,
        decimal top, decimal bottom, float at, bool onLeft, SKPaint line, SKPaint text,
        SKFont font, float s)
    {
        float topPx = layout.ToPixels(x, top).Y, bottomPx = layout.ToPixels(x, bottom).Y;
        float sideX = layout.ToPixels(x, 0).X;
        float reach = 4 * s;
        canvas.DrawLine(at, topPx, at, bottomPx, line);
        // Each end gets an extension line and a 45° tick slash across the dimension line.
        foreach (float y in new[] { topPx, bottomPx })
        {
            // The extension runs from just beyond the lane back to 2·s short of the side.
            canvas.DrawLine(at + (onLeft ? -reach : reach), y, sideX + (onLeft ? -2 * s : 2 * s), y, line);
            canvas.DrawLine(at - reach, y + reach, at + reach, y - reach, line);
        }
        float mid = (topPx + bottomPx) / 2;
        // On the right the label is moved further out by 0.8 of the font size so the rotated text
        // clears the line.
        float labelX = onLeft ? at - 4 * s : at + 4 * s + font.Size * 0.8f;
        canvas.Save();
        // Rotating −90° about the label point makes the text read bottom to top along the vertical
        // line.
        canvas.RotateDegrees(-90, labelX, mid);
        canvas.DrawText(Format(bottom - top), labelX, mid, SKTextAlign.Center, font, text);
        canvas.Restore();
    }

    // an aligned dimension along one straight side, offset away from the frame's centre so it
    // stays outside the frame
    private static void DrawAligned(SKCanvas canvas, SKPoint a, SKPoint b, string label,
        SKRect frame, SKPaint line, SKPaint text, SKFont font, float s)
    {
        SKPoint along = Normalize(b - a);
        // The normal is the edge direction turned 90°; its sign is fixed by the check below.
        SKPoint normal = new(-along.Y, along.X);
        SKPoint Out(SKPoint p, float d) => new(p.X + normal.X * d, p.Y + normal.Y * d);
        SKPoint mid = new((a.X + b.X) / 2, (a.Y + b.Y) / 2);
        // A positive dot product means the normal points toward the frame's centre, so it is
        // reversed.
        if (normal.X * (frame.MidX - mid.X) + normal.Y * (frame.MidY - mid.Y) > 0)
            normal = new SKPoint(-normal.X, -normal.Y);     // always stack outside the frame
        float rise = 12 * s, reach = 4 * s;
        SKPoint e0 = Out(a, rise), e1 = Out(b, rise);
        canvas.DrawLine(e0, e1, line);
        foreach (var (p, e) in new[] { (a, e0), (b, e1) })
        {
            // Extension lines start 2·s off the edge and run past the dimension line by reach.
            canvas.DrawLine(Out(p, 2 * s), Out(p, rise + reach), line);
            // The tick runs along the diagonal of the edge direction and the normal.
            canvas.DrawLine(e.X - reach * (along.X + normal.X), e.Y - reach * (along.Y + normal.Y),
                e.X + reach * (along.X + normal.X), e.Y + reach * (along.Y + normal.Y), line);
        }
        float angle = MathF.Atan2(along.Y, along.X) * 180 / MathF.PI;
        // Angles outside (−90°, 90°] are turned by 180° so the label never reads upside down; an
        // edge pointing left (180°) becomes 360°, i.e. level.
        if (angle > 90 || angle <= -90)
            angle += 180;
        // The label sits 4·s further out than the dimension line.
        SKPoint m = Out(new SKPoint((e0.X + e1.X) / 2, (e0.Y + e1.Y) / 2), 4 * s);
        canvas.Save();
        canvas.RotateDegrees(angle, m.X, m.Y);
        canvas.DrawText(label, m.X, m.Y, SKTextAlign.Center, font, text);
        canvas.Restore();
    }

    // a dimension chain at a constant distance outside the frame: a line with tick marks at
    // the given world coordinates and centred labels between consecutive ticks
    private static void DrawChain(SKCanvas canvas, ConstructionLayout layout, IReadOnlyList<decimal> points,
        float at, bool horizontal, SKPaint line, SKPaint text, SKFont font, float s)
    {
        // Maps a millimetre value along the chain's axis, holding the other coordinate at 0.
        float Pixel(decimal mm) => horizontal
            ? layout.ToPixels(mm, 0).X : layout.ToPixels(0, mm).Y;
        SKRect f = layout.FrameRect;
        float tick = 4 * s;
        // Min and max let a horizontal line be drawn whatever order the end points come in.
        float first = Pixel(points[0]), last = Pixel(points[^1]);
        if (horizontal)
            canvas.DrawLine(Math.Min(first, last), at, Math.Max(first, last), at, line);
        else
            canvas.DrawLine(at, first, at, last, line);

        foreach (decimal point in points)
        {
            float p = Pixel(point);
            if (horizontal)
            {
                // Where the shaped frame reports a top at this x, the extension stops at that
                // slope; otherwise it stops at the frame's top.
                float topEdge = layout.Geometry.Frame.OuterShape?.TopAt(point)
                    is { } topAt ? layout.ToPixels(point, topAt).Y : f.Top;   // stop short of a roof slope
                canvas.DrawLine(p, at - tick, p, topEdge - 2 * s, line);
                canvas.DrawLine(p - tick, at + tick, p + tick, at - tick, line);
            }
            else
            {
                // Vertical extension lines always run to the frame rectangle's left edge.
                canvas.DrawLine(at - tick, p, f.Left - 2 * s, p, line);
                canvas.DrawLine(at - tick, p + tick, at + tick, p - tick, line);
            }
        }

        for (int i = 1; i < points.Count; i++)
        {
            // Labels are the gaps between consecutive points: [0, 800, 1600] yields "800" and
            // "800".
            string label = Format(points[i] - points[i - 1]);
            float mid = (Pixel(points[i - 1]) + Pixel(points[i])) / 2;
            if (horizontal)
                canvas.DrawText(label, mid, at - 4 * s, SKTextAlign.Center, font, text);
            else
            {
                canvas.Save();
                // The label is rotated −90° about its anchor to run along the vertical chain.
                canvas.RotateDegrees(-90, at - 4 * s, mid);
                canvas.DrawText(label, at - 4 * s, mid, SKTextAlign.Center, font, text);
                canvas.Restore();
            }
        }
    }

    private static void DrawWatermark(SKCanvas canvas, SKSize size, string watermark, DrawingPalette palette)
    {
        using SKPaint paint = Fill(palette.Watermark);
        using SKFont font = new(SKTypeface.Default, Math.Min(size.Width, size.Height) / 4) { Embolden = true };
        canvas.Save();
        // The text is rotated −30° about the canvas centre and centred there.
        canvas.RotateDegrees(-30, size.Width / 2, size.Height / 2);
        canvas.DrawText(watermark, size.Width / 2, size.Height / 2 + font.Size / 3,
            SKTextAlign.Center, font, paint);
        canvas.Restore();
    }

    /// <summary>
    /// Formats with at most one decimal, no grouping and a '.' separator in every culture: 1234.56
    /// becomes "1234.6" and 800 becomes "800".
    /// </summary>
    internal static string Format(decimal mm) =>
        mm.ToString("0.#", CultureInfo.InvariantCulture);

    /// <summary>
    /// Returns null for a null string or any string that SKColor.TryParse rejects.
    /// </summary>
    internal static SKColor? ParseColor(string? hex) =>
        hex is not null && SKColor.TryParse(hex, out SKColor color) ? color : null;

    private static void DrawRect(SKCanvas canvas, SKRect rect, SKPaint fill, SKPaint stroke)
    {
        canvas.DrawRect(rect, fill);
        canvas.DrawRect(rect, stroke);
    }

    /// <summary>
    /// Each call returns a new paint that the caller owns; every caller here disposes it through a
    /// using declaration.
    /// </summary>
    private static SKPaint Fill(SKColor color) => new()
    {
        Color = color,
        Style = SKPaintStyle.Fill,
        IsAntialias = true,
    };

    private static SKPaint Stroke(SKColor color, float width) => new()
    {
        Color = color,
        Style = SKPaintStyle.Stroke,
        StrokeWidth = width,
        IsAntialias = true,
    };
}
