// Stands in for QuestPDF (not served by any registry here): the infrastructure types that
// RalraRa.Reports uses - units, colours, sizes, text styles, document and dynamic-component contracts.
using System.Globalization;

namespace QuestPDF.Infrastructure;

public enum Unit { Point, Millimetre }

public enum LicenseType { Community }

internal static class UnitExtensions
{
    public static float ToPoints(this float value, Unit unit) =>
        unit == Unit.Millimetre ? value * 72f / 25.4f : value;
}

/// <summary>An ARGB colour.</summary>
public readonly record struct Color(byte A, byte R, byte G, byte B)
{
    /// <summary>Reads "#RGB", "#RRGGBB" or "#AARRGGBB".</summary>
    public static Color FromHex(string hex)
    {
        ArgumentNullException.ThrowIfNull(hex);
        string h = hex.TrimStart('#');
        if (h.Length == 3)
        {
            h = string.Concat(h.Select(c => $"{c}{c}"));
        }
        if (h.Length == 6)
        {
            h = "FF" + h;
        }
        if (h.Length != 8 || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
        {
            throw new ArgumentException($"'{hex}' is not a hex colour.", nameof(hex));
        }
        return new Color((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
    }

    public static Color FromARGB(byte alpha, byte red, byte green, byte blue) => new(alpha, red, green, blue);
}

public readonly record struct Size(float Width, float Height);

/// <summary>A text style; unset values come from the surrounding default style.</summary>
public sealed record TextStyle
{
    public static TextStyle Default { get; } = new();

    internal string[]? Families { get; init; }
    internal float? Size { get; init; }
    internal Color? Color { get; init; }
    internal bool? IsBold { get; init; }
    internal bool? IsItalic { get; init; }

    public TextStyle FontFamily(params string[] families) => this with { Families = families };
    public TextStyle FontSize(float size) => this with { Size = size };
    public TextStyle FontColor(Color color) => this with { Color = color };
    public TextStyle Bold(bool value = true) => this with { IsBold = value };
    public TextStyle Italic(bool value = true) => this with { IsItalic = value };

    /// <summary>This style with the values it leaves unset taken from <paramref name="parent"/>.</summary>
    internal TextStyle Over(TextStyle parent) => new()
    {
        Families = Families ?? parent.Families,
        Size = Size ?? parent.Size,
        Color = Color ?? parent.Color,
        IsBold = IsBold ?? parent.IsBold,
        IsItalic = IsItalic ?? parent.IsItalic
    };
}

/// <summary>Anything that can be laid out on a page.</summary>
public interface IElement;

/// <summary>A slot that takes exactly one element; the fluent methods fill it.</summary>
public interface IContainer
{
    IElement? Child { get; set; }
}

public interface IDocument
{
    DocumentMetadata GetMetadata();
    void Compose(IDocumentContainer container);
}

public interface IDocumentContainer
{
    void Page(Action<Fluent.PageDescriptor> handler);
}

public sealed class DocumentMetadata
{
    public string? Title { get; set; }
    public string? Author { get; set; }
    public string? Keywords { get; set; }
    public string? Creator { get; set; }
    public string? Producer { get; set; }
    public string? Language { get; set; }
}

/// <summary>Content that is composed page by page; <see cref="State"/> tells how far it got.</summary>
public interface IDynamicComponent<TState>
{
    TState State { get; set; }
    DynamicComponentComposeResult Compose(DynamicContext context);
}

public sealed class DynamicComponentComposeResult
{
    public required IElement Content { get; init; }
    public bool HasMoreContent { get; init; }
}

/// <summary>An element made by a dynamic component, with the size it takes.</summary>
public interface IDynamicElement : IElement
{
    Size Size { get; }
}

public sealed class DynamicContext
{
    private readonly Elements.Element owner;

    internal DynamicContext(Elements.Element owner, Size availableSize)
    {
        this.owner = owner;
        AvailableSize = availableSize;
    }

    /// <summary>The space left for the component on the current page.</summary>
    public Size AvailableSize { get; }

    /// <summary>Builds content and measures it at the available width.</summary>
    public IDynamicElement CreateElement(Action<IContainer> content)
    {
        ArgumentNullException.ThrowIfNull(content);
        var element = new Elements.DynamicElement();
        content(element);
        element.Prepare(owner.Style, owner.Layout);
        var plan = element.Measure(new Size(AvailableSize.Width, Elements.Element.Unbounded));
        element.Size = new Size(plan.Width, plan.Height);
        return element;
    }
}
