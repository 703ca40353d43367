/*
 * Turns a ConstructionGeometry into a netDxf document in millimetres: Create builds the colour
 * layers, draws outlines, opening symbols, dimension chains and an optional watermark, and Write
 * saves that document to a stream. Every coordinate passes through the local Point function, which
 * flips the y axis against the frame's outer height, because geometry y grows downward while DXF y
 * grows upward. Drawing order is frame or curtain-wall members, then dividers, then each field's
 * glass, sash, symbols and handle, and finally dimensions. The local helpers share the document
 * and that flip, and dashed entities go through SetDash.
 */
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using RalraRa.Core.Constructions;
using RalraRa.Core.Geometry;

namespace RalraRa.Drawing;

/// <summary>Exports construction geometry to layered AutoCAD DXF with real dimensions.</summary>
public static class ConstructionDxfExporter
{
    public const string FrameLayer = "WC_FRAME";
    public const string DividerLayer = "WC_DIVIDERS";
    public const string StulpLayer = "WC_STULP";
    public const string SashLayer = "WC_SASHES";
    public const string GlassLayer = "WC_GLASS";
    public const string SymbolLayer = "WC_SYMBOLS";
    public const string DimensionLayer = "WC_DIMENSIONS";
    public const string WatermarkLayer = "WC_WATERMARK";
    /// <summary>
    /// Linetype scale given by SetDash to every dashed entity.
    /// </summary>
    private const double DashScale = 40;

    public static void Write(
        Stream output,
        ConstructionGeometry geometry,
        HandleHeightRule? handleHeights = null,
        string? watermark = null)
    {
        ArgumentNullException.ThrowIfNull(output);
        ArgumentNullException.ThrowIfNull(geometry);
        // Nothing is written to the stream until Create has finished building the whole document.
        Create(geometry, handleHeights, watermark).Save(output);
    }

    public static DxfDocument Create(
        ConstructionGeometry geometry,
        HandleHeightRule? handleHeights = null,
        string? watermark = null)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        // Outer frame height drives the y flip in Point: with a height of 1500, a geometry point
        // at y = 200 lands at DXF y = 1300.
        decimal height = geometry.Frame.Outer.Height;
        var doc = new DxfDocument();
        doc.DrawingVariables.InsUnits = netDxf.Units.DrawingUnits.Millimeters;
        var frame = new Layer(FrameLayer) { Color = AciColor.Default };
        var divider = new Layer(DividerLayer) { Color = AciColor.Blue };
        var stulp = new Layer(StulpLayer) { Color = AciColor.Magenta };
        var sash = new Layer(SashLayer) { Color = AciColor.Green };
        var glass = new Layer(GlassLayer) { Color = AciColor.Cyan };
        var symbol = new Layer(SymbolLayer) { Color = new AciColor(8) };
        var dim = new Layer(DimensionLayer) { Color = AciColor.Red };
        // A curtain wall replaces the frame outline: each member face becomes a rectangle on the
        // frame layer, and any vent frames are drawn with mitred corners on the sash layer.
        if (geometry.CurtainWall is { } curtainWall)
        {
            foreach (CurtainMember member in curtainWall.Members)
                AddRect(member.Face, frame);
            foreach (FieldGeometry field in geometry.Fields.Where(f => f.VentFrame is not null))
                AddRectFrame(field.VentFrame!.Outer, field.VentFrame.Light, sash, false);
        }
        else if (geometry.Frame is { OuterShape: { } frameOuter, InnerShape: { } frameInner })
        {
            AddPolygonFrame(frameOuter, frameInner, frame);
        }
        else
        {
            AddRectFrame(geometry.Frame.Outer, geometry.Frame.Inner, frame, geometry.Frame.Threshold is not null);
        }
        // Dividers are drawn only when there is no curtain wall; otherwise the loop runs over an
        // empty collection.
        foreach (DividerGeometry dividerGeometry in geometry.CurtainWall is null ? geometry.AllDividers : [])
        {
            // A shaped divider face always goes to the divider layer, even for a stulp; only
            // rectangular stulp faces use the stulp layer.
            if (dividerGeometry.FaceShape is { } faceShape)
            {
                AddPolygon(faceShape, divider);
            }
            else
            {
                AddRect(dividerGeometry.Face, dividerGeometry.IsStulp ? stulp : divider);
            }
            if (dividerGeometry.IsStulp)
            {
                // The stulp axis line runs the full face height at AxisMm.
                AddLine(dividerGeometry.AxisMm, dividerGeometry.Face.Y, dividerGeometry.AxisMm, dividerGeometry.Face.Bottom, stulp);
            }
        }

        foreach (FieldGeometry field in geometry.Fields)
        {
            foreach (PaneGeometry pane in field.Panes)
            {
                if (pane.GlassShape is { } glassShape)
                {
                    // Glass is drawn dashed whenever it is wider than its light opening.
                    AddPolygon(glassShape, glass, pane.Glass.Width > pane.Light.Width);
                }
                else
                {
                    AddRect(pane.Glass, glass, pane.Glass.Width > pane.Light.Width);
                }
            }

            if (field.Sash is { } sashGeometry)
            {
                // Dash style comes from the opening direction seen from inside and applies to the
                // sash outer outline and to every opening symbol line.
                bool dashed = OpeningSymbols.IsDashed(field.Field.Direction, DrawingView.Inside);
                if (sashGeometry is { OuterShape: { } sashOuter, LightShape: { } sashLight })
                    AddPolygonFrame(sashOuter, sashLight, sash, dashed);
                else
                    AddRectFrame(sashGeometry.Outer, sashGeometry.Light, sash, false, dashed);
                foreach (LineMm line in OpeningSymbols.Lines(field))
                {
                    AddLine(line.X1, line.Y1, line.X2, line.Y2, symbol, dashed);
                }

                if (OpeningSymbols.Handle(field, handleHeights) is { } handle)
                {
                    // The handle marker is a 120 by 18 mm rectangle centred on the handle point,
                    // laid along the handle's orientation.
                    AddRect(
                        handle.Horizontal
                            ? new RectMm(handle.X - 60, handle.Y - 9, 120, 18)
                            : new RectMm(handle.X - 9, handle.Y - 60, 18, 120),
                        symbol);
                }
            }
        }

        // Dimensions receive the Point function so they share the same y flip as the outlines.
        AddDimensions(doc, geometry, dim, Point);
        if (!string.IsNullOrWhiteSpace(watermark))
        {
            // Text height is a quarter of the shorter outer side: a 1200 by 1500 frame gives 300
            // mm text, centred on the frame and rotated 30 degrees.
            double textHeight = Math.Min((double)geometry.Frame.Outer.Width, (double)geometry.Frame.Outer.Height) / 4;
            var text = new Text(watermark, Point(geometry.Frame.Outer.Width / 2, height / 2), textHeight)
            {
                Layer = new Layer(WatermarkLayer) { Color = AciColor.Red },
                Alignment = TextAlignment.MiddleCenter,
                Rotation = 30
            };
            doc.Entities.Add(text);
        }
        return doc;

        Vector2 Point(decimal x, decimal y) => new((double)x, (double)(height - y));
        void AddRect(RectMm r, Layer layer, bool dashed = false)
        {
            // Rectangles with zero or negative width or height are skipped without adding
            // anything.
            if (r.Width <= 0 || r.Height <= 0)
            {
                return;
            }

            var line = new Polyline2D([
                new Polyline2DVertex(Point(r.X, r.Y)),
                new Polyline2DVertex(Point(r.Right, r.Y)),
                new Polyline2DVertex(Point(r.Right, r.Bottom)),
                new Polyline2DVertex(Point(r.X, r.Bottom))
            ], isClosed: true) { Layer = layer };
            SetDash(line, dashed);
            doc.Entities.Add(line);
        }

        void AddPolygon(PolygonMm polygon, Layer layer, bool dashed = false)
        {
            // Fewer than three points cannot form a closed outline, so nothing is added.
            if (polygon.Count < 3)
                return;
            var line = new Polyline2D(polygon.Points.Select(p => new Polyline2DVertex(Point(p.X, p.Y))), isClosed: true)
            {
                Layer = layer
            };
            SetDash(line, dashed);
            doc.Entities.Add(line);
        }

        void AddPolygonFrame(PolygonMm outer, PolygonMm inner, Layer layer, bool hiddenOuter = false)
        {
            AddPolygon(outer, layer, hiddenOuter);
            AddPolygon(inner, layer);
            // Corner connectors pair points by index, so they are drawn only when both outlines
            // have the same point count; otherwise only the two outlines appear.
            if (outer.Count == inner.Count)
            {
                for (int i = 0; i < outer.Count; i++)
                    AddLine(outer[i].X, outer[i].Y, inner[i].X, inner[i].Y, layer);
            }
        }

        void AddLine(decimal x1, decimal y1, decimal x2, decimal y2, Layer layer, bool dashed = false)
        {
            var line = new Line(Point(x1, y1), Point(x2, y2)) { Layer = layer };
            SetDash(line, dashed);
            doc.Entities.Add(line);
        }

        // Top corners are always joined diagonally; with buttBottom the inner bottom corners drop
        // vertically to the outer bottom edge instead, as for a frame with a threshold. Only the
        // outer rectangle can be dashed.
        void AddRectFrame(RectMm outer, RectMm inner, Layer layer, bool buttBottom, bool hiddenOuter = false)
        {
            AddRect(outer, layer, hiddenOuter);
            AddRect(inner, layer);
            AddLine(outer.X, outer.Y, inner.X, inner.Y, layer);
            AddLine(outer.Right, outer.Y, inner.Right, inner.Y, layer);
            if (buttBottom)
            {
                AddLine(inner.X, inner.Bottom, inner.X, outer.Bottom, layer);
                AddLine(inner.Right, inner.Bottom, inner.Right, outer.Bottom, layer);
            }
            else
            {
                AddLine(outer.X, outer.Bottom, inner.X, inner.Bottom, layer);
                AddLine(outer.Right, outer.Bottom, inner.Right, inner.Bottom, layer);
            }
        }
    }

    /// <summary>
    /// Leaves the entity's linetype unchanged when not dashed; otherwise sets the dashed linetype
    /// and the shared scale.
    /// </summary>
    internal static void SetDash(EntityObject entity, bool dashed)
    {
        if (!dashed)
        {
            return;
        }

        entity.Linetype = Linetype.Dashed;
        entity.LinetypeScale = DashScale;
    }

    private static void AddDimensions(DxfDocument doc, ConstructionGeometry geometry, Layer layer, Func<decimal, decimal, Vector2> point)
    {
        RectMm outer = geometry.Frame.Outer;
        // Style sizes grow with the longer outer side but have floors: for 2700 mm, text is 60,
        // arrows 45 and extension overshoot 22.5; for 600 mm the floors 20, 15 and 10 apply.
        double longSide = Math.Max((double)outer.Width, (double)outer.Height);
        var style = new DimensionStyle("WC_MM")
        {
            TextHeight = Math.Max(20, longSide / 45),
            ArrowSize = Math.Max(15, longSide / 60),
            DimArrow1 = DimensionArrowhead.ArchitecturalTick,
            DimArrow2 = DimensionArrowhead.ArchitecturalTick,
            DimLineColor = AciColor.Red,
            ExtLineColor = AciColor.Red,
            TextColor = AciColor.Red,
            LengthPrecision = 1,
            DecimalSeparator = '.',
            SuppressLinearTrailingZeros = true,
            ExtLineOffset = 5,
            ExtLineExtend = Math.Max(10, longSide / 120),
        };
        // Spacing between dimension rows is four text heights, for example 240 for 60 mm text.
        double step = style.TextHeight * 4;
        var xChain = ConstructionLayout.Chain(geometry, SplitOrientation.Vertical);
        var yChain = ConstructionLayout.Chain(geometry, SplitOrientation.Horizontal);
        bool complexFrame = geometry.CurtainWall is not null;
        int horizontalLevel = 0;
        // The inner chain of split positions is added only when it has more than two points,
        // meaning at least one split, or for a curtain wall; the overall width then moves one
        // level further out.
        if (xChain.Count > 2 || complexFrame)
        {
            AddChain(xChain, horizontal: true, horizontalLevel++);
        }

        AddChain([0m, outer.Width], horizontal: true, horizontalLevel);
        int verticalLevel = 0;
        if (yChain.Count > 2 || complexFrame)
        {
            AddChain(yChain, horizontal: false, verticalLevel++);
        }

        AddChain([0m, outer.Height], horizontal: false, verticalLevel);

        // Each edge of a shaped outer outline gets its own dimension in addition to the chains.
        if (geometry.Frame.OuterShape is { } shape)
        {
            for (int i = 0; i < shape.Count; i++)
            {
                PointMm a = shape[i], b = shape[i + 1];
                if (a.X == b.X)
                {
                    // Local outline is authored in frame coordinates; its top node corresponds
                    // to the application's overall height dimension and does not need a sill
                    // dimension. Lower non-zero outer nodes still receive a vertical dimension.
                    if (Math.Min(a.Y, b.Y) <= 0m)
                    {
                        continue;
                    }

                    // Edges with positive x get an offset of minus one step; edges at x = 0 sit
                    // one level beyond the overall height dimension, so with verticalLevel 1 the
                    // overall one is at two steps and this one at three.
                    double offset = a.X > 0m ? -step : step * (verticalLevel + 2);
                    // The upper point is passed first, matching the order the vertical chains use.
                    var dim = new LinearDimension(point(a.X, Math.Max(a.Y, b.Y)), point(a.X, Math.Min(a.Y, b.Y)), offset, 90, style) { Layer = layer };
                    doc.Entities.Add(dim);
                    continue;
                }
                // Edges lying wholly on y = outer height are skipped; every remaining sloped or
                // horizontal edge gets an aligned dimension one step away.
                if (a.Y == outer.Height && b.Y == outer.Height)
                {
                    continue;
                }
                var custom = new AlignedDimension(point(a.X, a.Y), point(b.X, b.Y), step, style) { Layer = layer };
                doc.Entities.Add(custom);
            }
        }

        // Adds one linear dimension per consecutive pair of positions, with level 0 one step from
        // the measured edge and level 1 two steps. Horizontal chains measure along y = 0 and
        // vertical ones along x = 0, with vertical points passed in reverse order.
        void AddChain(IReadOnlyList<decimal> points, bool horizontal, int level)
        {
            double offset = step * (level + 1);
            for (int i = 0; i + 1 < points.Count; i++)
            {
                var dim = horizontal
                    ? new LinearDimension(point(points[i], 0), point(points[i + 1], 0), offset, 0, style)
                    : new LinearDimension(point(0, points[i + 1]), point(0, points[i]), offset, 90, style);
                dim.Layer = layer;
                doc.Entities.Add(dim);
            }
        }
    }
}
