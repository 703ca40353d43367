// Stands in for QuestPDF (not served by any registry here): the layout tree. Each element is
// measured in the space left on the page (fits whole, fits in part, or does not fit) and then drawn;
// elements that run over several pages keep how far they got.
using PdfSharp.Drawing;
using QuestPDF.Drawing.Exceptions;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

internal enum Fit { Wrap, Partial, Full }

internal readonly record struct Plan(Fit Type, float Width, float Height)
{
    public static Plan Wrap => new(Fit.Wrap, 0, 0);
    public static Plan Empty => new(Fit.Full, 0, 0);
}

/// <summary>What the elements share while a document is laid out: the page being drawn and its numbers.</summary>
internal sealed class LayoutContext
{
    private readonly Dictionary<(string, float, bool, bool), XFont> fonts = [];

    public XGraphics Graphics { get; set; } = null!;
    public int PageNumber { get; set; }
    public int TotalPages { get; set; }

    public XFont Font(TextStyle style)
    {
        string family = Drawing.FontManager.Pick(style.Families);
        var key = (family, style.Size ?? 12f, style.IsBold ?? false, style.IsItalic ?? false);
        if (!fonts.TryGetValue(key, out XFont? font))
        {
            XFontStyleEx flags = (key.Item3 ? XFontStyleEx.Bold : 0) | (key.Item4 ? XFontStyleEx.Italic : 0);
            fonts[key] = font = new XFont(family, key.Item2, flags);
        }
        return font;
    }

    public static XColor ToXColor(Color c) => XColor.FromArgb(c.A, c.R, c.G, c.B);
}

internal abstract class Element : IElement
{
    /// <summary>Height given when content is measured for its natural size.</summary>
    public const float Unbounded = 1_000_000f;

    /// <summary>Room left for rounding when sizes are compared.</summary>
    public const float Epsilon = 0.01f;

    public LayoutContext Layout { get; private set; } = null!;
    public TextStyle Style { get; private set; } = TextStyle.Default;

    protected virtual IEnumerable<Element> Children => [];

    /// <summary>Hands the inherited text style and the layout down the tree before layout.</summary>
    public virtual void Prepare(TextStyle style, LayoutContext layout)
    {
        Style = style;
        Layout = layout;
        foreach (Element child in Children)
        {
            child.Prepare(style, layout);
        }
    }

    /// <summary>Forgets how far the element got, so it is drawn again in full (repeated headers).</summary>
    public virtual void Reset()
    {
        foreach (Element child in Children)
        {
            child.Reset();
        }
    }

    public abstract Plan Measure(Size available);

    /// <summary>Draws at (x, y) in the space given by the parent.</summary>
    public abstract void Draw(float x, float y, Size size);

    protected XGraphics G => Layout.Graphics;
}

/// <summary>A slot holding one child; the base of every element that wraps another.</summary>
internal class Container : Element, IContainer
{
    public IElement? Child { get; set; }

    protected Element? Inner => (Element?)Child;

    protected override IEnumerable<Element> Children => Inner is { } c ? [c] : [];

    public override Plan Measure(Size available) => Inner?.Measure(available) ?? Plan.Empty;

    public override void Draw(float x, float y, Size size) => Inner?.Draw(x, y, size);
}

internal sealed class DynamicElement : Container, IDynamicElement
{
    public Size Size { get; set; }
}

internal sealed class Padding(float left, float top, float right, float bottom) : Container
{
    public float Left = left, Top = top, Right = right, Bottom = bottom;

    public override Plan Measure(Size available)
    {
        var inner = new Size(available.Width - Left - Right, available.Height - Top - Bottom);
        if (inner.Width < -Epsilon || inner.Height < -Epsilon)
        {
            return Plan.Wrap;
        }
        Plan plan = base.Measure(inner);
        return plan.Type == Fit.Wrap ? plan : plan with { Width = plan.Width + Left + Right, Height = plan.Height + Top + Bottom };
    }

    public override void Draw(float x, float y, Size size) =>
        base.Draw(x + Left, y + Top, new Size(size.Width - Left - Right, size.Height - Top - Bottom));
}

internal sealed class Background(Color color) : Container
{
    public override void Draw(float x, float y, Size size)
    {
        G.DrawRectangle(new XSolidBrush(LayoutContext.ToXColor(color)), x, y, size.Width, size.Height);
        base.Draw(x, y, size);
    }
}

/// <summary>Lines along the edges; they take no space.</summary>
internal sealed class Border : Container
{
    public float Left, Top, Right, Bottom;
    public Color Color = Helpers.Colors.Black;

    public override void Draw(float x, float y, Size size)
    {
        base.Draw(x, y, size);
        XColor color = LayoutContext.ToXColor(Color);
        if (Top > 0) G.DrawLine(new XPen(color, Top), x, y, x + size.Width, y);
        if (Bottom > 0) G.DrawLine(new XPen(color, Bottom), x, y + size.Height, x + size.Width, y + size.Height);
        if (Left > 0) G.DrawLine(new XPen(color, Left), x, y, x, y + size.Height);
        if (Right > 0) G.DrawLine(new XPen(color, Right), x + size.Width, y, x + size.Width, y + size.Height);
    }
}

/// <summary>Places the child at its own size along one axis: -1 left/top, 0 centre/middle, 1 right/bottom.</summary>
internal sealed class Alignment(int? horizontal, int? vertical) : Container
{
    public override void Draw(float x, float y, Size size)
    {
        Plan plan = base.Measure(size);
        float width = horizontal is null ? size.Width : plan.Width;
        float height = vertical is null ? size.Height : plan.Height;
        float dx = (size.Width - width) * ((horizontal ?? -1) + 1) / 2;
        float dy = (size.Height - height) * ((vertical ?? -1) + 1) / 2;
        base.Draw(x + dx, y + dy, new Size(width, height));
    }
}

/// <summary>Width, Height, MaxWidth and MaxHeight.</summary>
internal sealed class Constrained : Container
{
    public float MinWidth, MinHeight, MaxWidth = float.MaxValue, MaxHeight = float.MaxValue;

    public override Plan Measure(Size available)
    {
        if (MinWidth > available.Width + Epsilon || MinHeight > available.Height + Epsilon)
        {
            return Plan.Wrap;
        }
        Plan plan = base.Measure(new Size(Math.Min(available.Width, MaxWidth), Math.Min(available.Height, MaxHeight)));
        return plan.Type == Fit.Wrap ? plan : plan with
        {
            Width = Math.Clamp(plan.Width, MinWidth, Math.Max(MinWidth, MaxWidth)),
            Height = Math.Clamp(plan.Height, MinHeight, Math.Max(MinHeight, MaxHeight))
        };
    }

    public override void Draw(float x, float y, Size size) =>
        base.Draw(x, y, new Size(Math.Min(size.Width, MaxWidth), Math.Min(size.Height, MaxHeight)));
}

/// <summary>Moves the whole child to the next page rather than splitting it.</summary>
internal sealed class ShowEntire : Container
{
    public override Plan Measure(Size available)
    {
        Plan plan = base.Measure(available);
        return plan.Type == Fit.Full ? plan : Plan.Wrap;
    }
}

internal sealed class DefaultTextStyle(Func<TextStyle, TextStyle> style) : Container
{
    public override void Prepare(TextStyle inherited, LayoutContext layout) =>
        base.Prepare(style(TextStyle.Default).Over(inherited), layout);
}

/// <summary>Turns the child about its centre; positive angles turn clockwise.</summary>
internal sealed class Rotate(float degrees) : Container
{
    public override void Draw(float x, float y, Size size)
    {
        XGraphicsState state = G.Save();
        // The turn is about the centre of the space given, while QuestPDF's Rotate turns about the
        // element's top-left corner, so content that QuestPDF would swing out of place stays
        // centred here.
        G.RotateAtTransform(degrees, new XPoint(x + size.Width / 2, y + size.Height / 2));
        base.Draw(x, y, size);
        G.Restore(state);
    }
}

internal sealed class Line(float thickness) : Element
{
    public Color Color = Helpers.Colors.Black;

    public override Plan Measure(Size available) =>
        thickness > available.Height + Epsilon ? Plan.Wrap : new Plan(Fit.Full, available.Width, thickness);

    public override void Draw(float x, float y, Size size) =>
        G.DrawLine(new XPen(LayoutContext.ToXColor(Color), thickness), x, y + thickness / 2, x + size.Width, y + thickness / 2);
}

/// <summary>Ends the page once; on the next page it takes no space.</summary>
internal sealed class PageBreak : Element
{
    private bool done;

    public override Plan Measure(Size available) => done ? Plan.Empty : new Plan(Fit.Partial, 0, 0);

    public override void Draw(float x, float y, Size size) => done = true;

    public override void Reset() => done = false;
}

/// <summary>Items one under another with a gap; an item that does not fit goes on the next page.</summary>
internal sealed class Column : Element
{
    public readonly List<Container> Items = [];
    public float Spacing;
    private int next;

    protected override IEnumerable<Element> Children => Items;

    public override void Reset()
    {
        next = 0;
        base.Reset();
    }

    public override Plan Measure(Size available) => Layout_(available, null);

    public override void Draw(float x, float y, Size size) => Layout_(size, (x, y));

    private Plan Layout_(Size available, (float X, float Y)? at)
    {
        float width = 0, height = 0;
        bool placed = false;
        for (int i = next; i < Items.Count; i++)
        {
            float gap = placed ? Spacing : 0;
            Plan plan = Items[i].Measure(new Size(available.Width, Math.Max(0, available.Height - height - gap)));
            if (plan.Type == Fit.Wrap || height + gap > available.Height + Epsilon)
            {
                return placed ? new Plan(Fit.Partial, width, height) : Plan.Wrap;
            }
            if (at is { } p)
            {
                Items[i].Draw(p.X, p.Y + height + gap, new Size(available.Width, plan.Height));
                if (plan.Type == Fit.Full)
                {
                    next = i + 1;
                }
            }
            width = Math.Max(width, plan.Width);
            height += gap + plan.Height;
            placed = true;
            if (plan.Type == Fit.Partial)
            {
                return new Plan(Fit.Partial, width, height);
            }
        }
        return new Plan(Fit.Full, width, height);
    }
}

/// <summary>Items side by side: fixed, natural (auto) or sharing the rest (relative) widths.</summary>
internal sealed class Row : Element
{
    public readonly List<(Container Item, float Constant, float Relative, bool Auto)> Items = [];
    private readonly HashSet<int> done = [];

    protected override IEnumerable<Element> Children => Items.Select(i => i.Item);

    public override void Reset()
    {
        done.Clear();
        base.Reset();
    }

    private float[] Widths(Size available)
    {
        var widths = new float[Items.Count];
        float used = 0, relative = 0;
        for (int i = 0; i < Items.Count; i++)
        {
            var item = Items[i];
            widths[i] = item.Auto ? item.Item.Measure(new Size(Math.Max(0, available.Width - used), available.Height)).Width : item.Constant;
            used += widths[i];
            relative += item.Relative;
        }
        for (int i = 0; i < Items.Count; i++)
        {
            if (Items[i].Relative > 0)
            {
                widths[i] = Math.Max(0, available.Width - used) * Items[i].Relative / relative;
            }
        }
        return widths;
    }

    public override Plan Measure(Size available)
    {
        float[] widths = Widths(available);
        float height = 0;
        bool partial = false;
        for (int i = 0; i < Items.Count; i++)
        {
            if (done.Contains(i))
            {
                continue;
            }
            Plan plan = Items[i].Item.Measure(new Size(widths[i], available.Height));
            if (plan.Type == Fit.Wrap)
            {
                return Plan.Wrap;
            }
            partial |= plan.Type == Fit.Partial;
            height = Math.Max(height, plan.Height);
        }
        float width = Items.Any(i => i.Relative > 0) ? available.Width : widths.Sum();
        return new Plan(partial ? Fit.Partial : Fit.Full, width, height);
    }

    public override void Draw(float x, float y, Size size)
    {
        float[] widths = Widths(size);
        float left = x;
        for (int i = 0; i < Items.Count; i++)
        {
            if (!done.Contains(i))
            {
                if (Items[i].Item.Measure(new Size(widths[i], size.Height)).Type == Fit.Full)
                {
                    done.Add(i);
                }
                Items[i].Item.Draw(left, y, new Size(widths[i], size.Height));
            }
            left += widths[i];
        }
    }
}

/// <summary>Cells filled row by row into the defined columns; the header rows repeat on every page.</summary>
internal sealed class Table : Element
{
    public readonly List<(float Constant, float Relative)> Columns = [];
    public readonly List<Container> HeaderCells = [];
    public readonly List<Container> Cells = [];
    private int nextRow;

    protected override IEnumerable<Element> Children => HeaderCells.Concat(Cells);

    public override void Reset()
    {
        nextRow = 0;
        base.Reset();
    }

    public override Plan Measure(Size available) => Layout_(available, null);

    public override void Draw(float x, float y, Size size)
    {
        Layout_(size, (x, y));
        foreach (Container cell in HeaderCells)
        {
            cell.Reset();
        }
    }

    private float[] Widths(float width)
    {
        float constant = Columns.Sum(c => c.Constant), relative = Columns.Sum(c => c.Relative);
        return Columns.Select(c => c.Constant + (relative > 0 ? Math.Max(0, width - constant) * c.Relative / relative : 0)).ToArray();
    }

    /// <summary>The height of one row of cells, or null when a cell does not fit whole.</summary>
    private float? RowHeight(List<Container> cells, int first, float[] widths, float available)
    {
        float height = 0;
        for (int c = 0; c < widths.Length && first + c < cells.Count; c++)
        {
            Plan plan = cells[first + c].Measure(new Size(widths[c], available));
            if (plan.Type != Fit.Full)
            {
                return null;
            }
            height = Math.Max(height, plan.Height);
        }
        return height;
    }

    private void DrawRow(List<Container> cells, int first, float[] widths, float x, float y, float height)
    {
        for (int c = 0; c < widths.Length && first + c < cells.Count; c++)
        {
            cells[first + c].Draw(x, y, new Size(widths[c], height));
            x += widths[c];
        }
    }

    private Plan Layout_(Size available, (float X, float Y)? at)
    {
        if (Columns.Count == 0)
        {
            return Plan.Empty;
        }
        float[] widths = Widths(available.Width);
        int columns = widths.Length;
        float height = 0;
        for (int first = 0; first < HeaderCells.Count; first += columns)
        {
            if (RowHeight(HeaderCells, first, widths, available.Height - height) is not { } h)
            {
                return Plan.Wrap;
            }
            if (at is { } p)
            {
                DrawRow(HeaderCells, first, widths, p.X, p.Y + height, h);
            }
            height += h;
        }
        int rows = (Cells.Count + columns - 1) / columns;
        for (int row = nextRow; row < rows; row++)
        {
            if (RowHeight(Cells, row * columns, widths, available.Height - height) is not { } h)
            {
                return row == nextRow ? Plan.Wrap : new Plan(Fit.Partial, available.Width, height);
            }
            if (at is { } p)
            {
                DrawRow(Cells, row * columns, widths, p.X, p.Y + height, h);
                nextRow = row + 1;
            }
            height += h;
        }
        return new Plan(Fit.Full, available.Width, height);
    }
}

/// <summary>Content with a part before and after it that repeat on every page the content spans.</summary>
internal sealed class Decoration : Element
{
    public readonly Container Before = new(), Content = new(), After = new();

    protected override IEnumerable<Element> Children => [Before, Content, After];

    public override Plan Measure(Size available)
    {
        Plan before = Before.Measure(available);
        Plan after = After.Measure(available);
        if (before.Type != Fit.Full || after.Type != Fit.Full)
        {
            return Plan.Wrap;
        }
        Plan content = Content.Measure(new Size(available.Width, available.Height - before.Height - after.Height));
        return content.Type == Fit.Wrap
            ? content
            : new Plan(content.Type, Math.Max(content.Width, Math.Max(before.Width, after.Width)), before.Height + content.Height + after.Height);
    }

    public override void Draw(float x, float y, Size size)
    {
        float before = Before.Measure(size).Height, after = After.Measure(size).Height;
        float content = size.Height - before - after;
        Before.Draw(x, y, new Size(size.Width, before));
        Content.Draw(x, y + before, new Size(size.Width, content));
        After.Draw(x, y + before + content, new Size(size.Width, after));
        Before.Reset();
        After.Reset();
    }
}

/// <summary>Hosts a dynamic component: asks it for the content of each page in turn.</summary>
internal sealed class Dynamic(Func<object?> getState, Action<object?> setState, Func<DynamicContext, DynamicComponentComposeResult> compose) : Element
{
    private bool done;
    private (object? State, Size Available, DynamicComponentComposeResult Result, object? After, Plan Plan)? last;

    public override void Reset()
    {
        done = false;
        last = null;
    }

    public override Plan Measure(Size available)
    {
        if (done)
        {
            return Plan.Empty;
        }
        object? state = getState();
        // Measuring again in the space the content took (as parents do before drawing) keeps the
        // content composed for the larger space, so the component is not asked to split differently.
        if (last is { } l && Equals(l.State, state) && available.Height <= l.Available.Height + Epsilon
            && available.Height >= l.Plan.Height - Epsilon && Math.Abs(available.Width - l.Available.Width) < Epsilon)
        {
            return l.Plan;
        }
        DynamicComponentComposeResult result = compose(new DynamicContext(this, available));
        object? after = getState();
        setState(state);
        Plan plan = ((Element)result.Content).Measure(available);
        if (plan.Type != Fit.Wrap)
        {
            plan = plan with { Type = result.HasMoreContent ? Fit.Partial : plan.Type };
        }
        last = (state, available, result, after, plan);
        return plan;
    }

    public override void Draw(float x, float y, Size size)
    {
        Plan plan = Measure(size);
        if (done || last is not { } l || plan.Type == Fit.Wrap)
        {
            return;
        }
        ((Element)l.Result.Content).Draw(x, y, size);
        setState(l.After);
        done = !l.Result.HasMoreContent;
        last = null;
    }
}

/// <summary>A picture scaled to the width (FitWidth) or into the whole space (FitArea), keeping its proportions.</summary>
internal abstract class Picture : Element
{
    public bool FitArea;

    protected abstract float Aspect { get; }

    public override Plan Measure(Size available)
    {
        float width = available.Width, height = width / Aspect;
        if (FitArea && height > available.Height)
        {
            height = available.Height;
            width = height * Aspect;
        }
        return height > available.Height + Epsilon ? Plan.Wrap : new Plan(Fit.Full, width, height);
    }

    public override void Draw(float x, float y, Size size)
    {
        Plan plan = Measure(size);
        Paint(x, y, plan.Width, plan.Height);
    }

    protected abstract void Paint(float x, float y, float width, float height);
}

internal sealed class Image(byte[] data) : Picture
{
    private XImage? image;

    private XImage Picture => image ??= XImage.FromStream(new MemoryStream(data));

    protected override float Aspect => (float)Picture.PixelWidth / Picture.PixelHeight;

    protected override void Paint(float x, float y, float width, float height) => G.DrawImage(Picture, x, y, width, height);
}

/// <summary>The page frame: header, content and footer, with a foreground over each page.</summary>
internal sealed class PageSet : Element
{
    public float Width = Helpers.PageSizes.A4.Width, Height = Helpers.PageSizes.A4.Height;
    public float MarginLeft, MarginTop, MarginRight, MarginBottom;
    public Color? PageColor;
    public Func<TextStyle, TextStyle>? TextStyle;
    public readonly Container Header = new(), Content = new(), Footer = new(), Foreground = new();

    protected override IEnumerable<Element> Children => [Header, Content, Footer, Foreground];

    public override Plan Measure(Size available) => throw new NotSupportedException();

    public override void Draw(float x, float y, Size size) => throw new NotSupportedException();

    /// <summary>Lays all pages of this set out, calling <paramref name="newPage"/> for each.</summary>
    public void Render(LayoutContext layout, Func<PdfSharp.Pdf.PdfPage> newPage)
    {
        Prepare(TextStyle?.Invoke(Infrastructure.TextStyle.Default) ?? Infrastructure.TextStyle.Default, layout);
        var inner = new Size(Width - MarginLeft - MarginRight, Height - MarginTop - MarginBottom);
        for (int pages = 1; ; pages++)
        {
            PdfSharp.Pdf.PdfPage page = newPage();
            page.Width = XUnit.FromPoint(Width);
            page.Height = XUnit.FromPoint(Height);
            using XGraphics graphics = XGraphics.FromPdfPage(page);
            layout.Graphics = graphics;
            layout.PageNumber++;
            if (PageColor is { } color)
            {
                graphics.DrawRectangle(new XSolidBrush(LayoutContext.ToXColor(color)), 0, 0, Width, Height);
            }
            Header.Reset();
            Footer.Reset();
            Foreground.Reset();
            Plan header = Header.Measure(inner), footer = Footer.Measure(inner);
            var space = new Size(inner.Width, inner.Height - header.Height - footer.Height);
            Plan content = Content.Measure(space);
            if (header.Type != Fit.Full || footer.Type != Fit.Full || content.Type == Fit.Wrap || pages > 1000)
            {
                throw new DocumentLayoutException(
                    $"Content on page {layout.PageNumber} does not fit in the {space.Width:0.#} × {space.Height:0.#} pt left by the header and footer.");
            }
            Header.Draw(MarginLeft, MarginTop, new Size(inner.Width, header.Height));
            Content.Draw(MarginLeft, MarginTop + header.Height, space);
            Footer.Draw(MarginLeft, MarginTop + inner.Height - footer.Height, new Size(inner.Width, footer.Height));
            if (Foreground.Measure(inner).Type != Fit.Wrap)
            {
                Foreground.Draw(MarginLeft, MarginTop, inner);
            }
            if (content.Type == Fit.Full)
            {
                return;
            }
        }
    }
}
