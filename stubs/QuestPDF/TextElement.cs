// Stands in for QuestPDF (not served by any registry here): a text block of styled spans,
// wrapped into lines at word boundaries, with the current page number and page count as spans.
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

internal sealed class TextSpan
{
    public string Text = string.Empty;
    public Func<LayoutContext, string>? Value;
    public TextStyle Style = TextStyle.Default;
}

internal sealed partial class TextBlock : Element
{
    private sealed record Fragment(string Text, XFont Font, Color Color, float Width);

    private sealed class TextLine
    {
        public readonly List<Fragment> Fragments = [];
        public float Width, TrimmedWidth, Ascent, Height;
    }

    public readonly List<TextSpan> Spans = [];
    public TextStyle BlockStyle = TextStyle.Default;
    private (float Width, List<TextLine> Lines)? cache;

    [GeneratedRegex(@"\S*\s*")]
    private static partial Regex Words();

    public override Plan Measure(Size available)
    {
        List<TextLine> lines = Lines(available.Width);
        float height = lines.Sum(l => l.Height);
        // A block taller than the space left gives Wrap as a whole in this stub, rather than
        // placing the lines that fit and carrying the rest to the next page as QuestPDF text does.
        return height > available.Height + Epsilon
            ? Plan.Wrap
            : new Plan(Fit.Full, lines.Max(l => l.TrimmedWidth), height);
    }

    public override void Draw(float x, float y, Size size)
    {
        foreach (TextLine line in Lines(size.Width))
        {
            float left = x;
            foreach (Fragment fragment in line.Fragments)
            {
                G.DrawString(fragment.Text, fragment.Font, new XSolidBrush(LayoutContext.ToXColor(fragment.Color)), left, y + line.Ascent);
                left += fragment.Width;
            }
            y += line.Height;
        }
    }

    private List<TextLine> Lines(float maxWidth)
    {
        bool fixedText = Spans.All(s => s.Value is null);
        if (fixedText && cache is { } c && Math.Abs(c.Width - maxWidth) < Epsilon)
        {
            return c.Lines;
        }
        TextStyle block = BlockStyle.Over(Style);
        var lines = new List<TextLine>();
        TextLine line = NewLine(lines, Layout.Font(block));
        foreach (TextSpan span in Spans)
        {
            TextStyle style = span.Style.Over(block);
            XFont font = Layout.Font(style);
            Color color = style.Color ?? Helpers.Colors.Black;
            string[] parts = (span.Value?.Invoke(Layout) ?? span.Text).Replace("\r", string.Empty).Split('\n');
            for (int p = 0; p < parts.Length; p++)
            {
                if (p > 0)
                {
                    line = NewLine(lines, font);
                }
                Grow(line, font);
                foreach (Match word in Words().Matches(parts[p]))
                {
                    if (word.Length == 0)
                    {
                        continue;
                    }
                    float trimmed = Width(word.Value.TrimEnd(), font);
                    if (line.Fragments.Count > 0 && line.Width + trimmed > maxWidth + Epsilon)
                    {
                        line = NewLine(lines, font);
                    }
                    if (trimmed > maxWidth + Epsilon)
                    {
                        // A word wider than the line is broken between letters.
                        foreach (char ch in word.Value)
                        {
                            float w = Width(ch.ToString(), font);
                            if (line.Fragments.Count > 0 && line.Width + w > maxWidth + Epsilon && !char.IsWhiteSpace(ch))
                            {
                                line = NewLine(lines, font);
                            }
                            Add(line, ch.ToString(), font, color, w, char.IsWhiteSpace(ch) ? 0 : w);
                        }
                        continue;
                    }
                    Add(line, word.Value, font, color, Width(word.Value, font), trimmed);
                }
            }
        }
        if (fixedText)
        {
            cache = (maxWidth, lines);
        }
        return lines;
    }

    private static TextLine NewLine(List<TextLine> lines, XFont font)
    {
        var line = new TextLine();
        Grow(line, font);
        lines.Add(line);
        return line;
    }

    private static void Grow(TextLine line, XFont font)
    {
        line.Ascent = Math.Max(line.Ascent, (float)(font.Size * font.Metrics.Ascent / font.Metrics.UnitsPerEm));
        // Line height comes only from the font's own height, with no line-height or letter-spacing
        // setting, both of which QuestPDF's TextStyle offers.
        line.Height = Math.Max(line.Height, (float)font.GetHeight());
    }

    private static void Add(TextLine line, string text, XFont font, Color color, float width, float trimmed)
    {
        Grow(line, font);
        line.TrimmedWidth = trimmed > 0 ? line.Width + trimmed : line.TrimmedWidth;
        line.Width += width;
        if (line.Fragments.Count > 0 && line.Fragments[^1] is var last && last.Font == font && last.Color == color)
        {
            line.Fragments[^1] = last with { Text = last.Text + text, Width = last.Width + width };
        }
        else
        {
            line.Fragments.Add(new Fragment(text, font, color, width));
        }
    }

    private float Width(string text, XFont font) => text.Length == 0 ? 0 : (float)G.MeasureString(text, font).Width;
}
