using RalraRa.Core.Bom;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;
using RalraRa.Core.Pricing;
using RalraRa.Core.Snapshots;
using RalraRa.Drawing;

namespace RalraRa.Reports.Pdf;

/// <summary>Позиция заказа для PDF-документа: исходная строка заказа и её конструкция, её проверка и
/// расчёт спецификации, собранные в одном месте, чтобы документы не дублировали этот разбор.</summary>
public sealed class PdfPosition
{
    private PdfPosition(OrderItem item, Construction? construction, ConstructionAnalysis? analysis,
        BillOfMaterials? bom, ConstructionCatalog catalog, IReadOnlyList<ValidationError> reasons)
    {
        Reasons = reasons;
        Item = item;
        Construction = construction;
        Geometry = analysis?.Geometry;
        // When the analysis did not run, the profile system is still looked up by its code, so a
        // line that cannot be read can still show its series.
        System = analysis?.System ?? catalog.FindSystem(construction?.SystemCode);
        Color = catalog.FindColor(construction?.ColorCode);
        Bom = bom;
        Catalog = catalog;
    }

    /// <summary>Строка заказа.</summary>
    public OrderItem Item { get; }

    /// <summary>Для позиции в снимке каталога заказа есть изменение расчёта.</summary>
    public bool IsOutdated { get; private init; }

    /// <summary>Номер позиции в заказе.</summary>
    public int Position => Item.Position;

    /// <summary>Количество.</summary>
    public int Quantity => Item.Quantity;

    /// <summary>Ширина, мм.</summary>
    public decimal WidthMm => Construction?.WidthMm ?? Item.WidthMm;

    /// <summary>Высота, мм.</summary>
    public decimal HeightMm => Construction?.HeightMm ?? Item.HeightMm;

    /// <summary>Площадь переплёта, м².</summary>
    public decimal AreaM2 => Construction?.OuterAreaM2 ?? WidthMm * HeightMm / 1_000_000M;

    /// <summary>Периметр переплёта, м (для расчёта по периметру).</summary>
    public decimal PerimeterM => (Construction?.OuterPerimeterMm ?? 2M * (WidthMm + HeightMm)) / 1000M;

    /// <summary>Причины, по которым позиция не строится или не считается. Пусто — позицию можно запускать.</summary>
    public IReadOnlyList<ValidationError> Reasons { get; }

    /// <summary>Конструкция строки. Пусто, когда конструкция не читалась.</summary>
    public Construction? Construction { get; }

    /// <summary>Геометрия конструкции строки. Пусто, когда конструкция не читалась.</summary>
    public ConstructionGeometry? Geometry { get; }

    /// <summary>Серия, по которой строка построена: из анализа, а без него — найденная в каталоге по коду.
    /// Пусто, если серия в каталоге не найдена.</summary>
    public ProfileSystem? System { get; }

    /// <summary>Цвет строки, найденный по её коду. Пусто, если цвета нет в каталоге.</summary>
    public Color? Color { get; }

    /// <summary>Спецификация строки. Пусто, когда строка не проходит проверку или не считается.</summary>
    public BillOfMaterials? Bom { get; }

    /// <summary>Каталог продажи, по которому строка строится и считается.</summary>
    public ConstructionCatalog Catalog { get; }

    /// <summary>Название серии из каталога, а когда серии там нет, — её код.</summary>
    public string SystemName => System?.Name ?? Construction?.SystemCode ?? string.Empty;

    /// <summary>Название цвета. Пусто, когда в строке нет кода и названия цвета.</summary>
    public string? ColorName => Color is { } color
        ? (string.IsNullOrWhiteSpace(color.Name) ? color.Code : color.Name)
        : Construction?.ColorCode;

    /// <summary>Строки спецификации по стеклу строки.</summary>
    public IEnumerable<BomLine> GlassLines => Bom?.InGroup(BomGroup.Glass) ?? Array.Empty<BomLine>();

    /// <summary>Описания стекла строки без повторов: обозначение из каталога, а для стекла вне каталога — его код.</summary>
    public IReadOnlyList<string> GlassDescriptions =>
        GlassLines.Where(l => !string.IsNullOrWhiteSpace(l.Code))
            .Select(l => Catalog.FindGlass(l.Code!) is { } glass ? GlassText(glass) : l.Code!)
            .Distinct(StringComparer.Ordinal)
            .ToList();

    /// <summary>Обозначение стекла, которое ставят в договор: его формула. Когда формулы нет, — название,
    /// а без названия — код.</summary>
    public static string GlassText(Glass glass)
    {
        ArgumentNullException.ThrowIfNull(glass);
        return string.IsNullOrWhiteSpace(glass.Formula)
            ? (string.IsNullOrWhiteSpace(glass.Name) ? glass.Code : glass.Name.Trim())
            : glass.Formula.Trim();
    }

    /// <summary>Эскиз строки: чертёж с её размерами и, по желанию, номерами полей. Пусто, когда конструкция
    /// не читалась.</summary>
    public string? Svg(int longSidePx = 700, bool dimensions = true, bool fieldNumbers = false, float scale = 1)
    {
        if (Geometry is not { } geometry)
        {
            return null;
        }
        (int width, int height) = ConstructionImageExporter.SizeFor(geometry, longSidePx);
        DrawingOptions options = new()
        {
            View = DrawingView.Inside,
            ShowDimensions = dimensions,
            ShowFieldNumbers = fieldNumbers,
            ProfileColorHex = Color?.PreviewHex,
            HandleHeights = System is null ? null : HandleHeightRule.For(System),
            Scale = scale
        };
        return ConstructionSvgExporter.ExportSvg(geometry, options, width, height);
    }

    /// <summary>Разбирает позиции заказа в документ. Позицию, конструкцию которой нельзя прочитать, не
    /// выбрасывают: она попадает в документ как есть, со своими причинами.</summary>
    public static IReadOnlyList<PdfPosition> Load(Order order, OrderCatalog catalog, BomPricing? pricing = null)
    {
        ArgumentNullException.ThrowIfNull(order);
        ArgumentNullException.ThrowIfNull(catalog);
        return order.OrderedItems.Select(i => Load(i, catalog, pricing)).ToList();
    }

    /// <summary>Разбирает одну строку в позицию документа: проверка, анализ конструкции и расчёт спецификации.
    /// Вызывается и из <see cref="Load(Order,OrderCatalog,BomPricing)"/> для каждой строки заказа.</summary>
    public static PdfPosition Load(OrderItem item, OrderCatalog orderCatalog, BomPricing? pricing = null)
    {
        ArgumentNullException.ThrowIfNull(item);
        ArgumentNullException.ThrowIfNull(orderCatalog);
        ConstructionCatalog catalog = orderCatalog.Catalog;
        // The reasons are worked out before the construction is read, so even a line that cannot
        // be read carries its reasons.
        IReadOnlyList<ValidationError> reasons = PositionCheck.Reasons(item, orderCatalog);
        Construction? construction;
        try
        {
            construction = item.ReadConstruction();
        }
        catch (ConstructionFormatException)
        {
            // A construction that cannot be read still becomes a position, with no construction,
            // geometry or bill of materials. Callers have to handle those nulls.
            return new PdfPosition(item, null, null, null, catalog, reasons);
        }
        ConstructionAnalysis analysis = ConstructionAnalyzer.Analyze(construction, catalog);
        BillOfMaterials? bom = null;
        if (reasons.Count == 0)
        {
            // Спецификация считается только у позиций без причин отказа.
            bom = BomCalculator.Calculate(construction, catalog, pricing ?? NullBomPricing());
        }
        return new PdfPosition(item, construction, analysis, bom, catalog, reasons)
        {
            IsOutdated = orderCatalog.Changes.Any(c => c.Position == item.Position)
        };
    }

    /// <summary>
    /// With no pricing given, an empty currency table is used, so the bill of materials can still
    /// be worked out without exchange rates.
    /// </summary>
    private static BomPricing NullBomPricing() => new(new CurrencyConverter(new Dictionary<Currency, decimal>()), Currency.EUR);
}
