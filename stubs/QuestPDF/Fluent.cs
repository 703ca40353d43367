// Stands in for QuestPDF (not served by any registry here): the fluent API that RalraRa.Reports
// calls - document and page set-up, the container methods and the descriptors - and PDF output.
using PdfSharp.Pdf;
using QuestPDF.Elements;
using QuestPDF.Infrastructure;
using E = QuestPDF.Elements;

namespace QuestPDF.Fluent;

public sealed class Document : IDocument, IDocumentContainer
{
    private readonly Action<IDocumentContainer> compose;
    private DocumentMetadata metadata = new();
    private List<PageSet> pages = [];

    private Document(Action<IDocumentContainer> compose) => this.compose = compose;

    public static Document Create(Action<IDocumentContainer> handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        return new Document(handler);
    }

    public Document WithMetadata(DocumentMetadata value)
    {
        metadata = value ?? throw new ArgumentNullException(nameof(value));
        return this;
    }

    public DocumentMetadata GetMetadata() => metadata;

    public void Compose(IDocumentContainer container) => compose(container);

    void IDocumentContainer.Page(Action<PageDescriptor> handler)
    {
        var page = new PageSet();
        handler(new PageDescriptor(page));
        pages.Add(page);
    }

    /// <summary>Lays the pages out twice: once to count them, then for real with the page count known.</summary>
    internal byte[] Generate()
    {
        int total;
        using (PdfDocument count = Render(null))
        {
            total = count.PageCount;
        }
        using PdfDocument pdf = Render(total);
        using var stream = new MemoryStream();
        pdf.Save(stream, false);
        return stream.ToArray();
    }

    private PdfDocument Render(int? totalPages)
    {
        pages = [];
        // The compose handler runs again on each of the two passes and builds a fresh element tree
        // each time. QuestPDF composes the document once and lays that same tree out twice, so any
        // side effects in the handler happen twice here but once there.
        compose(this);
        var pdf = new PdfDocument();
        pdf.Info.Title = metadata.Title ?? string.Empty;
        pdf.Info.Author = metadata.Author ?? string.Empty;
        pdf.Info.Keywords = metadata.Keywords ?? string.Empty;
        pdf.Info.Creator = metadata.Creator ?? string.Empty;
        var layout = new LayoutContext { TotalPages = totalPages ?? 0 };
        foreach (PageSet set in pages)
        {
            set.Render(layout, pdf.AddPage);
        }
        return pdf;
    }
}

public static class GenerateExtensions
{
    public static byte[] GeneratePdf(this IDocument document)
    {
        ArgumentNullException.ThrowIfNull(document);
        return document is Document own
            ? own.Generate()
            : Document.Create(document.Compose).WithMetadata(document.GetMetadata()).Generate();
    }
}

public sealed class PageDescriptor
{
    private readonly PageSet page;

    internal PageDescriptor(PageSet page) => this.page = page;

    public void Size(Helpers.PageSize size) => (page.Width, page.Height) = (size.Width, size.Height);

    public void Margin(float value, Unit unit = Unit.Point)
    {
        float v = value.ToPoints(unit);
        page.MarginLeft = page.MarginTop = page.MarginRight = page.MarginBottom = v;
    }

    public void MarginBottom(float value, Unit unit = Unit.Point) => page.MarginBottom = value.ToPoints(unit);

    public void PageColor(Color color) => page.PageColor = color;

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => page.TextStyle = handler;

    public IContainer Header() => page.Header;
    public IContainer Content() => page.Content;
    public IContainer Footer() => page.Footer;
    public IContainer Foreground() => page.Foreground;
}

public static class ContainerExtensions
{
    private static T Put<T>(this IContainer container, T element) where T : Element
    {
        ArgumentNullException.ThrowIfNull(container);
        container.Child = element;
        return element;
    }

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    public static IContainer Padding(this IContainer c, float value) => c.Put(new E.Padding(value, value, value, value));
    public static IContainer PaddingVertical(this IContainer c, float value) => c.Put(new E.Padding(0, value, 0, value));
    public static IContainer PaddingHorizontal(this IContainer c, float value) => c.Put(new E.Padding(value, 0, value, 0));
    public static IContainer PaddingTop(this IContainer c, float value) => c.Put(new E.Padding(0, value, 0, 0));
    public static IContainer PaddingBottom(this IContainer c, float value) => c.Put(new E.Padding(0, 0, 0, value));
    public static IContainer PaddingLeft(this IContainer c, float value) => c.Put(new E.Padding(value, 0, 0, 0));
    public static IContainer PaddingRight(this IContainer c, float value) => c.Put(new E.Padding(0, 0, value, 0));

    public static IContainer Border(this IContainer c, float value, Unit unit = Unit.Point)
    {
        float v = value.ToPoints(unit);
        return c.Put(new Border { Left = v, Top = v, Right = v, Bottom = v });
    }

    public static IContainer BorderTop(this IContainer c, float value) => c.Put(new Border { Top = value });
    public static IContainer BorderBottom(this IContainer c, float value) => c.Put(new Border { Bottom = value });

    /// <summary>Colours the border set just before; without one it adds a border of no width.</summary>
    public static IContainer BorderColor(this IContainer c, Color color)
    {
        Border border = c as Border ?? c.Put(new Border());
        border.Color = color;
        return border;
    }

    public static IContainer Background(this IContainer c, Color color) => c.Put(new Background(color));

    public static IContainer AlignLeft(this IContainer c) => c.Put(new Alignment(-1, null));
    public static IContainer AlignCenter(this IContainer c) => c.Put(new Alignment(0, null));
    public static IContainer AlignRight(this IContainer c) => c.Put(new Alignment(1, null));
    public static IContainer AlignMiddle(this IContainer c) => c.Put(new Alignment(null, 0));
    public static IContainer AlignBottom(this IContainer c) => c.Put(new Alignment(null, 1));

    public static IContainer Width(this IContainer c, float value, Unit unit = Unit.Point)
    {
        float v = value.ToPoints(unit);
        return c.Put(new Constrained { MinWidth = v, MaxWidth = v });
    }

    public static IContainer Height(this IContainer c, float value, Unit unit = Unit.Point)
    {
        float v = value.ToPoints(unit);
        return c.Put(new Constrained { MinHeight = v, MaxHeight = v });
    }

    public static IContainer MaxWidth(this IContainer c, float value, Unit unit = Unit.Point) =>
        c.Put(new Constrained { MaxWidth = value.ToPoints(unit) });

    public static IContainer MaxHeight(this IContainer c, float value, Unit unit = Unit.Point) =>
        c.Put(new Constrained { MaxHeight = value.ToPoints(unit) });

    public static IContainer ShowEntire(this IContainer c) => c.Put(new ShowEntire());

    public static IContainer Rotate(this IContainer c, float degrees) => c.Put(new Rotate(degrees));

    public static IContainer DefaultTextStyle(this IContainer c, Func<TextStyle, TextStyle> handler) =>
        c.Put(new E.DefaultTextStyle(handler));

    public static void PageBreak(this IContainer c) => c.Put(new PageBreak());

    public static void Column(this IContainer c, Action<ColumnDescriptor> handler) =>
        handler(new ColumnDescriptor(c.Put(new E.Column())));

    public static void Row(this IContainer c, Action<RowDescriptor> handler) =>
        handler(new RowDescriptor(c.Put(new E.Row())));

    public static void Table(this IContainer c, Action<TableDescriptor> handler) =>
        handler(new TableDescriptor(c.Put(new E.Table())));

    public static void Decoration(this IContainer c, Action<DecorationDescriptor> handler) =>
        handler(new DecorationDescriptor(c.Put(new E.Decoration())));

    public static void Dynamic<TState>(this IContainer c, IDynamicComponent<TState> component)
    {
        ArgumentNullException.ThrowIfNull(component);
        c.Put(new E.Dynamic(() => component.State, s => component.State = (TState)s!, component.Compose));
    }

    public static TextSpanDescriptor Text(this IContainer c, string? text)
    {
        var span = new TextSpan { Text = text ?? string.Empty };
        c.Put(new TextBlock()).Spans.Add(span);
        return new TextSpanDescriptor(span);
    }

    public static void Text(this IContainer c, Action<TextDescriptor> handler) =>
        handler(new TextDescriptor(c.Put(new TextBlock())));

    public static ImageDescriptor Image(this IContainer c, byte[] data) => new(c.Put(new E.Image(data)));

    public static ImageDescriptor Svg(this IContainer c, string svg) => new(c.Put(new SvgPicture(svg)));

    public static LineDescriptor LineHorizontal(this IContainer c, float thickness) => new(c.Put(new Line(thickness)));
}

public sealed class ColumnDescriptor
{
    private readonly E.Column column;

    internal ColumnDescriptor(E.Column column) => this.column = column;

    public void Spacing(float value) => column.Spacing = value;

    public IContainer Item()
    {
        var item = new Container();
        column.Items.Add(item);
        return item;
    }
}

public sealed class RowDescriptor
{
    private readonly E.Row row;

    internal RowDescriptor(E.Row row) => this.row = row;

    private IContainer Add(float constant, float relative, bool auto)
    {
        var item = new Container();
        row.Items.Add((item, constant, relative, auto));
        return item;
    }

    public IContainer RelativeItem(float size = 1) => Add(0, size, false);
    public IContainer ConstantItem(float size, Unit unit = Unit.Point) => Add(size.ToPoints(unit), 0, false);
    public IContainer AutoItem() => Add(0, 0, true);
}

public sealed class TableDescriptor
{
    private readonly E.Table table;

    internal TableDescriptor(E.Table table) => this.table = table;

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) =>
        handler(new TableColumnsDefinitionDescriptor(table));

    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(table.HeaderCells));

    public IContainer Cell()
    {
        var cell = new Container();
        table.Cells.Add(cell);
        return cell;
    }
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly E.Table table;

    internal TableColumnsDefinitionDescriptor(E.Table table) => this.table = table;

    public void RelativeColumn(float size = 1) => table.Columns.Add((0, size));
    public void ConstantColumn(float size, Unit unit = Unit.Point) => table.Columns.Add((size.ToPoints(unit), 0));
}

public sealed class TableCellDescriptor
{
    private readonly List<Container> cells;

    internal TableCellDescriptor(List<Container> cells) => this.cells = cells;

    public IContainer Cell()
    {
        var cell = new Container();
        cells.Add(cell);
        return cell;
    }
}

public sealed class DecorationDescriptor
{
    private readonly E.Decoration decoration;

    internal DecorationDescriptor(E.Decoration decoration) => this.decoration = decoration;

    public IContainer Before() => decoration.Before;
    public IContainer Content() => decoration.Content;
    public IContainer After() => decoration.After;
}

public sealed class TextDescriptor
{
    private readonly TextBlock block;

    internal TextDescriptor(TextBlock block) => this.block = block;

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => block.BlockStyle = handler(TextStyle.Default);

    public TextSpanDescriptor Span(string? text) => Add(new TextSpan { Text = text ?? string.Empty });

    public TextSpanDescriptor CurrentPageNumber() => Add(new TextSpan { Value = l => l.PageNumber.ToString() });

    public TextSpanDescriptor TotalPages() =>
        Add(new TextSpan { Value = l => (l.TotalPages > 0 ? l.TotalPages : l.PageNumber).ToString() });

    private TextSpanDescriptor Add(TextSpan span)
    {
        block.Spans.Add(span);
        return new TextSpanDescriptor(span);
    }
}

public sealed class TextSpanDescriptor
{
    private readonly TextSpan span;

    internal TextSpanDescriptor(TextSpan span) => this.span = span;

    public TextSpanDescriptor Bold()
    {
        span.Style = span.Style.Bold();
        return this;
    }

    public TextSpanDescriptor Italic()
    {
        span.Style = span.Style.Italic();
        return this;
    }

    public TextSpanDescriptor FontSize(float size)
    {
        span.Style = span.Style.FontSize(size);
        return this;
    }

    public TextSpanDescriptor FontColor(Color color)
    {
        span.Style = span.Style.FontColor(color);
        return this;
    }
}

public sealed class ImageDescriptor
{
    private readonly Picture picture;

    internal ImageDescriptor(Picture picture) => this.picture = picture;

    public ImageDescriptor FitWidth()
    {
        picture.FitArea = false;
        return this;
    }

    public ImageDescriptor FitArea()
    {
        picture.FitArea = true;
        return this;
    }
}

public sealed class LineDescriptor
{
    private readonly Line line;

    internal LineDescriptor(Line line) => this.line = line;

    public LineDescriptor LineColor(Color color)
    {
        line.Color = color;
        return this;
    }
}
