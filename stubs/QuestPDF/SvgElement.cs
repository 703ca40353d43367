// Stands in for QuestPDF (not served by any registry here): an SVG picture drawn as vectors.
// It reads the shapes a Skia SVG canvas writes (rect, circle, ellipse, line, polyline, polygon,
// path with M/L/H/V/C/Q/Z, text, groups, transforms and clip paths) and draws them with PDFsharp.
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

internal sealed partial class SvgPicture : Picture
{
    private readonly XElement root;
    private readonly float width, height;

    public SvgPicture(string svg)
    {
        root = XDocument.Parse(svg).Root ?? throw new ArgumentException("Empty SVG.", nameof(svg));
        float[] box = Numbers(root.Attribute("viewBox")?.Value);
        width = Number(root, "width") is > 0 and var w ? w : box.ElementAtOrDefault(2);
        height = Number(root, "height") is > 0 and var h ? h : box.ElementAtOrDefault(3);
        if (width <= 0 || height <= 0)
        {
            throw new ArgumentException("The SVG has no size.", nameof(svg));
        }
    }

    protected override float Aspect => width / height;

    [GeneratedRegex(@"[A-Za-z]|[-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?")]
    private static partial Regex PathTokens();

    [GeneratedRegex(@"(\w+)\s*\(([^)]*)\)")]
    private static partial Regex Transforms();

    protected override void Paint(float x, float y, float w, float h)
    {
        XGraphicsState state = G.Save();
        G.TranslateTransform(x, y);
        G.ScaleTransform(w / width, h / height);
        G.IntersectClip(new XRect(0, 0, width, height));
        foreach (XElement child in root.Elements())
        {
            Render(child);
        }
        G.Restore(state);
    }

    private void Render(XElement e)
    {
        string name = e.Name.LocalName;
        if (name is "defs" or "clipPath" or "title" or "desc" or "style")
        {
            return;
        }
        XGraphicsState state = G.Save();
        if (e.Attribute("transform")?.Value is { } transform)
        {
            G.MultiplyTransform(Matrix(transform));
        }
        if (e.Attribute("clip-path")?.Value is { } clip && ClipPath(clip) is { } clipPath)
        {
            G.IntersectClip(clipPath);
        }
        if (name == "g")
        {
            foreach (XElement child in e.Elements())
            {
                Render(child);
            }
        }
        else if (name == "text")
        {
            DrawText(e);
        }
        else if (Shape(e) is { } path)
        {
            XBrush? brush = Paint(e, "fill", "black") is { } fill ? new XSolidBrush(fill) : null;
            XPen? pen = Paint(e, "stroke", "none") is { } stroke ? new XPen(stroke, Inherited(e, "stroke-width", 1)) : null;
            path.FillMode = Attr(e, "fill-rule") == "evenodd" ? XFillMode.Alternate : XFillMode.Winding;
            if (brush is not null || pen is not null)
            {
                G.DrawPath(pen, brush, path);
            }
        }
        G.Restore(state);
    }

    private void DrawText(XElement e)
    {
        string text = e.Value.Trim();
        if (text.Length == 0 || Paint(e, "fill", "black") is not { } color)
        {
            return;
        }
        string weight = Attr(e, "font-weight") ?? "normal";
        bool bold = weight == "bold" || (int.TryParse(weight, out int w) && w >= 600);
        XFont font = Layout.Font(Style.FontSize(Inherited(e, "font-size", 12)).Bold(bold));
        // Text-anchor, font-family and the positions of tspan children are not read in this stub;
        // the whole trimmed text is drawn from the element's x and y in the surrounding style's
        // font, whereas QuestPDF renders SVG text through Skia.
        G.DrawString(text, font, new XSolidBrush(color), Number(e, "x"), Number(e, "y"));
    }

    private XGraphicsPath? ClipPath(string reference)
    {
        string id = reference.Replace("url(#", string.Empty).TrimEnd(')').Trim();
        XElement? clip = root.Descendants().FirstOrDefault(d => d.Name.LocalName == "clipPath" && (string?)d.Attribute("id") == id);
        var path = new XGraphicsPath();
        foreach (XElement shape in clip?.Elements() ?? [])
        {
            if (Shape(shape) is { } part)
            {
                path.AddPath(part, false);
            }
        }
        return clip is null ? null : path;
    }

    private static XGraphicsPath? Shape(XElement e)
    {
        var path = new XGraphicsPath();
        switch (e.Name.LocalName)
        {
            case "rect":
                // Rounded-corner rx and ry are not read, so a rounded rect is drawn square in this
                // stub, unlike QuestPDF's Skia-based SVG rendering.
                path.AddRectangle(Number(e, "x"), Number(e, "y"), Number(e, "width"), Number(e, "height"));
                break;
            case "circle":
            case "ellipse":
                float rx = Number(e, "rx", Number(e, "r")), ry = Number(e, "ry", Number(e, "r"));
                path.AddEllipse(Number(e, "cx") - rx, Number(e, "cy") - ry, 2 * rx, 2 * ry);
                break;
            case "line":
                path.AddLine(Number(e, "x1"), Number(e, "y1"), Number(e, "x2"), Number(e, "y2"));
                break;
            case "polyline":
            case "polygon":
                float[] n = Numbers(e.Attribute("points")?.Value);
                XPoint[] points = Enumerable.Range(0, n.Length / 2).Select(i => new XPoint(n[2 * i], n[2 * i + 1])).ToArray();
                if (points.Length < 2)
                {
                    return null;
                }
                path.AddLines(points);
                if (e.Name.LocalName == "polygon")
                {
                    path.CloseFigure();
                }
                break;
            case "path":
                AddPath(path, e.Attribute("d")?.Value ?? string.Empty);
                break;
            default:
                return null;
        }
        return path;
    }

    private static void AddPath(XGraphicsPath path, string d)
    {
        MatchCollection tokens = PathTokens().Matches(d);
        int i = 0;
        char command = 'M';
        XPoint current = default, start = default;
        float Next() => float.Parse(tokens[i++].Value, CultureInfo.InvariantCulture);
        XPoint Point(bool relative) => new XPoint(Next(), Next()) + (relative ? (XVector)current : default);
        while (i < tokens.Count)
        {
            if (char.IsLetter(tokens[i].Value[0]))
            {
                command = tokens[i++].Value[0];
            }
            bool relative = char.IsLower(command);
            XPoint p;
            switch (char.ToUpperInvariant(command))
            {
                case 'M':
                    path.StartFigure();
                    current = start = Point(relative);
                    command = relative ? 'l' : 'L';
                    break;
                case 'L':
                    p = Point(relative);
                    path.AddLine(current, p);
                    current = p;
                    break;
                case 'H':
                    p = new XPoint(Next() + (relative ? current.X : 0), current.Y);
                    path.AddLine(current, p);
                    current = p;
                    break;
                case 'V':
                    p = new XPoint(current.X, Next() + (relative ? current.Y : 0));
                    path.AddLine(current, p);
                    current = p;
                    break;
                case 'C':
                    XPoint c1 = Point(relative), c2 = Point(relative);
                    p = Point(relative);
                    path.AddBezier(current, c1, c2, p);
                    current = p;
                    break;
                case 'Q':
                    XPoint c = Point(relative);
                    p = Point(relative);
                    path.AddBezier(current, current + (c - current) * (2.0 / 3), p + (c - p) * (2.0 / 3), p);
                    current = p;
                    break;
                case 'Z':
                    path.CloseFigure();
                    current = start;
                    if (i < tokens.Count && !char.IsLetter(tokens[i].Value[0]))
                    {
                        return;
                    }
                    break;
                default:
                    // Arcs and the shorthand curves are not written by the drawings; the rest is dropped.
                    return;
            }
        }
    }

    private static XMatrix Matrix(string transform)
    {
        XMatrix matrix = XMatrix.Identity;
        foreach (Match m in Transforms().Matches(transform))
        {
            float[] v = Numbers(m.Groups[2].Value);
            XMatrix step = XMatrix.Identity;
            // SkewX and skewY match no case and add no step, so a skewed element is drawn unskewed
            // in this stub, unlike QuestPDF.
            switch (m.Groups[1].Value)
            {
                case "matrix" when v.Length == 6:
                    step = new XMatrix(v[0], v[1], v[2], v[3], v[4], v[5]);
                    break;
                case "translate":
                    step.TranslatePrepend(v.ElementAtOrDefault(0), v.ElementAtOrDefault(1));
                    break;
                case "scale" when v.Length > 0:
                    step.ScalePrepend(v[0], v.Length > 1 ? v[1] : v[0]);
                    break;
                case "rotate" when v.Length > 0:
                    step.RotateAtPrepend(v[0], new XPoint(v.ElementAtOrDefault(1), v.ElementAtOrDefault(2)));
                    break;
            }
            matrix.Prepend(step);
        }
        return matrix;
    }

    private static XColor? Paint(XElement e, string property, string fallback)
    {
        string value = (Attr(e, property) ?? fallback).Trim();
        if (value is "none" or "transparent")
        {
            return null;
        }
        // Opacity is read only on the element itself, so opacity set on a group does not fade its
        // children here, whereas in QuestPDF it fades the whole group.
        double opacity = Inherited(e, property + "-opacity", 1) * Number(e, "opacity", 1);
        // A fill or stroke that names a gradient or pattern through url() matches no branch and
        // falls back to black in this stub, whereas QuestPDF, through Skia, paints the gradient.
        XColor color = value.StartsWith('#')
            ? LayoutContext.ToXColor(Color.FromHex(value))
            : value.StartsWith("rgb", StringComparison.Ordinal) && Numbers(value[value.IndexOf('(')..]) is { Length: >= 3 } rgb
                ? XColor.FromArgb((int)rgb[0], (int)rgb[1], (int)rgb[2])
                : XColor.FromKnownColor(Enum.TryParse(value, true, out XKnownColor known) ? known : XKnownColor.Black);
        return XColor.FromArgb((int)Math.Round(opacity * color.A * 255), color);
    }

    /// <summary>A presentation attribute, on the element or inherited from its groups.</summary>
    private static string? Attr(XElement e, string name) =>
        e.AncestorsAndSelf().Select(a => a.Attribute(name)?.Value).FirstOrDefault(v => v is not null);

    private static float Number(XElement e, string name, float fallback = 0) =>
        Numbers(e.Attribute(name)?.Value) is { Length: > 0 } n ? n[0] : fallback;

    private static float Inherited(XElement e, string name, float fallback) =>
        Numbers(Attr(e, name)) is { Length: > 0 } n ? n[0] : fallback;

    private static float[] Numbers(string? text) =>
        text is null ? [] : PathTokens().Matches(text).Where(m => !char.IsLetter(m.Value[0]))
            .Select(m => float.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();
}
