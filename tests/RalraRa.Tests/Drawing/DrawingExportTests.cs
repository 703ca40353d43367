/*
 * Checks the drawing exporters on computed constructions: PNG size and content, SVG frame corners,
 * DXF entities and header, the opening-symbol lines of a shaped tilt-turn sash, and the SVG for
 * each cutting bar. Window builds a construction from the single-sash template, then resizes and
 * splits it. Calculate runs it against a small in-memory catalog of four profiles and throws with
 * the resolver's errors when the profiles can't be resolved. The private helpers at the end read
 * SVG points, DXF code/value pairs and the ENTITIES section, so the assertions compare numbers
 * rather than text.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;
using RalraRa.Core.Cutting;
using RalraRa.Drawing;
using SkiaSharp;

namespace RalraRa.Tests.Drawing;

public class DrawingExportTests
{
    /// <summary>
    /// The frame's 70 mm face width is what puts the DXF inner frame rectangle 70 mm inside the
    /// outer one.
    /// </summary>
    private static readonly ProfileSystem Catalog = new()
    {
        Code = "T70",
        Profiles =
        [
            new Profile { Id = 1, Code = "F70", Role = ProfileRole.Frame, FaceWidthMm = 70m },
            new Profile { Id = 2, Code = "S80", Role = ProfileRole.Sash, FaceWidthMm = 80m },
            new Profile { Id = 3, Code = "M84", Role = ProfileRole.Mullion, FaceWidthMm = 84m },
            new Profile { Id = 4, Code = "B20", Role = ProfileRole.Bead, FaceWidthMm = 20m },
        ]
    };

    /// <summary>A 1500 x 1200 window from the single-sash template, resized and split with the editor.</summary>
    private static ConstructionGeometry Window()
    {
        Construction construction = ConstructionTemplates.Create(ConstructionTemplate.SingleSashWindow, "T70", "WHITE", "4-16-4");
        ConstructionEditor.Resize(construction, 1500m, 1200m);
        // SplitField takes a geometry computed for the current size, so Calculate runs once before
        // the split and again after it.
        ConstructionEditor.SplitField(construction, Calculate(construction), construction.Fields.Single().Id, SplitOrientation.Vertical);
        return Calculate(construction);
    }

    private static ConstructionGeometry Calculate(Construction construction)
    {
        var errors = new List<ValidationError>();
        ConstructionProfiles profiles = ConstructionProfiles.Resolve(construction, Catalog, errors)
            ?? throw new InvalidOperationException(string.Join(", ", errors.Select(e => e.ToString())));
        return ConstructionCalculator.Calculate(construction, Catalog, profiles);
    }

    [Fact]
    public void Png_export_decodes_as_an_image_of_the_asked_size()
    {
        byte[] png = ConstructionImageExporter.ExportPng(Window(), new DrawingOptions(), 640, 480);

        using SKBitmap bitmap = SKBitmap.Decode(png);
        Assert.Equal((640, 480), (bitmap.Width, bitmap.Height));
        // Something besides the white background was drawn.
        Assert.Contains(Enumerable.Range(0, 480), y => bitmap.GetPixel(320, y) != SKColors.White);
    }

    [Fact]
    public void Svg_export_holds_the_frame_outline_at_the_construction_size()
    {
        ConstructionGeometry geometry = Window();
        var options = new DrawingOptions();
        XDocument svg = XDocument.Parse(ConstructionSvgExporter.ExportSvg(geometry, options, 900, 750));
        // The layout is built with the same size and options as the export, so its FrameRect gives
        // the pixel coordinates the SVG should contain.
        ConstructionLayout layout = ConstructionLayout.Create(geometry, new SKSize(900, 750), options);
        SKRect frame = layout.FrameRect;
        // The frame size in pixels is the construction size times PixelsPerMm, compared to two
        // decimal places.
        Assert.Equal(1500f * layout.PixelsPerMm, frame.Width, 2);
        Assert.Equal(1200f * layout.PixelsPerMm, frame.Height, 2);

        // The frame members are drawn with the four outer corners of that rectangle.
        List<SKPoint> points = svg.Descendants().SelectMany(Points).ToList();
        foreach (SKPoint corner in new[] { new SKPoint(frame.Left, frame.Top), new SKPoint(frame.Right, frame.Top),
                     new SKPoint(frame.Right, frame.Bottom), new SKPoint(frame.Left, frame.Bottom) })
        {
            // A 0.5-pixel tolerance absorbs float rounding in the exported coordinates.
            Assert.Contains(points, p => SKPoint.Distance(p, corner) < 0.5f);
        }
    }

    [Fact]
    public void Dxf_holds_the_frame_lines_on_their_layer_at_the_construction_coordinates()
    {
        ConstructionGeometry geometry = Window();
        using var stream = new MemoryStream();
        ConstructionDxfExporter.Write(stream, geometry);
        List<(int Code, string Value)> pairs = DxfPairs(System.Text.Encoding.ASCII.GetString(stream.ToArray()));
        List<List<(int Code, string Value)>> entities = EntitiesSection(pairs);

        // Each frame LWPOLYLINE on FrameLayer becomes its vertex list, with x (code 10) and y
        // (code 20) interleaved in file order.
        var frameOutlines = entities
            .Where(e => e[0].Value == "LWPOLYLINE" && Value(e, 8) == ConstructionDxfExporter.FrameLayer)
            .Select(e => e.Where(p => p.Code is 10 or 20).Select(p => double.Parse(p.Value, CultureInfo.InvariantCulture)).ToList())
            .ToList();
        // Outer rectangle, Y flipped so the construction's top edge is at DXF y = 1200.
        Assert.Contains(frameOutlines, c => c.SequenceEqual([0, 1200, 1500, 1200, 1500, 0, 0, 0]));
        // Inner rectangle 70 mm in.
        Assert.Contains(frameOutlines, c => c.SequenceEqual([70, 1130, 1430, 1130, 1430, 70, 70, 70]));
        // Corner joints, e.g. the top-left mitre from (0, 1200) to (70, 1130).
        Assert.Contains(entities, e => e[0].Value == "LINE" && Value(e, 8) == ConstructionDxfExporter.FrameLayer
            && Value(e, 10) == "0.0" && Value(e, 20) == "1200.0" && Value(e, 11) == "70.0" && Value(e, 21) == "1130.0");
        // The layer is declared in the layer table, the drawing is in millimetres ($INSUNITS 4).
        Assert.Contains(pairs, p => p == (2, ConstructionDxfExporter.FrameLayer));
        // A header variable name pair is followed by its value pair, so the unit code is the next
        // pair, with code 70.
        int units = pairs.FindIndex(p => p == (9, "$INSUNITS"));
        Assert.Equal((70, "4"), pairs[units + 1]);
        // Overall width dimension measures the frame.
        Assert.Contains(entities, e => e[0].Value == "DIMENSION" && Value(e, 42) == "1500.0");
    }

    [Fact]
    public void A_shaped_tilt_turn_sash_gets_both_turn_and_tilt_lines()
    {
        Construction construction = ConstructionTemplates.Create(ConstructionTemplate.SingleSashWindow, "T70", "WHITE", "4-16-4");
        // Replacing the rectangle with a trapezoid gives the sash a LightShape, which the opening
        // symbols must follow.
        ConstructionEditor.SetShape(construction, ConstructionShape.Trapezoid(construction.WidthMm, 1200m, 1400m));
        FieldGeometry field = Calculate(construction).Fields.Single();
        Assert.Equal(FieldFill.TiltTurn, field.Field.Fill);
        Assert.NotNull(field.Sash!.LightShape);
        Assert.Equal(4, OpeningSymbols.Lines(field).Count);
    }

    [Fact]
    public void Cutting_bar_svg_holds_one_bar_for_each_bar_of_a_plan()
    {
        var key = CutGroupKey.Create(CutMaterialKind.Profile, "T70", "F70", "WHITE");
        var settings = new CuttingSettings(4m, 10m, 500m, [6000m]);
        // A 6000 mm bar holds at most two 2500 mm pieces (3 × 2500 = 7500), so five pieces need
        // more than one bar.
        CutPiece[] pieces = [.. Enumerable.Repeat(new CutPiece(2500m, 45m, 45m), 5)];
        CutGroupResult plan = CuttingOptimizer.Optimize(key, settings, pieces);
        Assert.True(plan.Bars.Count >= 2);

        foreach (CutBar bar in plan.Bars)
        {
            XDocument svg = XDocument.Parse(CuttingBarSvgExporter.ExportBar(plan, bar.Number, new CuttingDrawingOptions(), 800f));
            // The bar's own row: its outline, its number and one outlined shape per piece laid on it.
            Assert.Single(svg.Descendants(), e => (string?)e.Attribute("stroke") == "#4B5563" && Points(e).Count() == 4);
            Assert.Contains(svg.Descendants(), e => e.Name.LocalName == "text" && e.Value.Trim() == $"#{bar.Number}");
            Assert.Equal(bar.Pieces.Count, svg.Descendants().Count(e => (string?)e.Attribute("stroke") == "#1D4ED8"));
        }
        // A bar number the plan doesn't have gives an SVG without any bar outline.
        string none = CuttingBarSvgExporter.ExportBar(plan, 99, new CuttingDrawingOptions(), 800f);
        Assert.DoesNotContain("#4B5563", none);
    }

    /// <summary>The corner points of an SVG rect or path.</summary>
    private static IEnumerable<SKPoint> Points(XElement e)
    {
        // A missing attribute reads as 0; the invariant culture keeps the decimal point the same
        // on every machine.
        float F(string n) => float.Parse((string?)e.Attribute(n) ?? "0", CultureInfo.InvariantCulture);
        if (e.Name.LocalName == "rect")
        {
            return [new(F("x"), F("y")), new(F("x") + F("width"), F("y")),
                new(F("x") + F("width"), F("y") + F("height")), new(F("x"), F("y") + F("height"))];
        }
        // Elements other than rect or path, and a path without d, give no points.
        if (e.Name.LocalName != "path" || (string?)e.Attribute("d") is not { } d)
            return [];
        // Every number in d is taken in order and paired as x, y; command letters are skipped, so
        // only paths made of coordinate pairs read correctly.
        var n = Regex.Matches(d, @"-?\d+(\.\d+)?").Select(m => float.Parse(m.Value, CultureInfo.InvariantCulture)).ToList();
        return Enumerable.Range(0, n.Count / 2).Select(i => new SKPoint(n[2 * i], n[2 * i + 1]));
    }

    private static List<(int Code, string Value)> DxfPairs(string text)
    {
        string[] lines = text.Split("\r\n");
        // DXF alternates a group-code line and a value line. Codes are trimmed of their padding
        // and values kept as written; the integer halving drops an odd last line, such as the
        // empty string after a final CRLF.
        return Enumerable.Range(0, lines.Length / 2).Select(i => (int.Parse(lines[2 * i].Trim()), lines[2 * i + 1])).ToList();
    }

    private static List<List<(int Code, string Value)>> EntitiesSection(List<(int Code, string Value)> pairs)
    {
        // The (2, ENTITIES) pair starts the section; each entity opens at a code-0 pair and
        // collects pairs until the next one, stopping at ENDSEC.
        int start = pairs.IndexOf((2, "ENTITIES"));
        var result = new List<List<(int, string)>>();
        for (int i = start + 1; pairs[i] != (0, "ENDSEC"); i++)
        {
            if (pairs[i].Code == 0)
                result.Add([]);
            result[^1].Add(pairs[i]);
        }
        return result;
    }

    /// <summary>
    /// First value with the given code in the entity, or null if it has none.
    /// </summary>
    private static string? Value(List<(int Code, string Value)> entity, int code)
        => entity.Where(p => p.Code == code).Select(p => p.Value).FirstOrDefault();
}
