using System.Text;

namespace RalraRa.Core.Bom;

/// <summary>Строка заказа стекла: один код стекла заданного размера в одном поле позиции.</summary>
/// <param name="Code">Код стекла без пробелов по краям.</param>
/// <param name="Position">Номер позиции.</param>
/// <param name="FieldNo">Номер поля (элемента) в конструкции, если задан.</param>
/// <param name="WidthMm">Ширина стекла, мм.</param>
/// <param name="HeightMm">Высота стекла, мм.</param>
/// <param name="Quantity">Количество стёкол с учётом количества изделий позиции.</param>
/// <param name="AreaM2">Площадь одного стекла, м².</param>
/// <param name="PaneNo">Номер стекла из BOM, иначе null.</param>
public sealed record GlassOrderLine(
    string Code,
    int Position,
    int? FieldNo,
    decimal WidthMm,
    decimal HeightMm,
    int Quantity,
    decimal AreaM2,
    int? PaneNo = null)
{
    /// <summary>Внутренний размер (ширина, высота), мм, если он задан в BOM.</summary>
    public (decimal W, decimal H)? Inner { get; init; }

    /// <summary>Форма стекла из BOM или null.</summary>
    public string? Shape { get; init; }

    /// <summary>
    /// This is the area of one pane multiplied by the full quantity. The per-code totals are sums
    /// of this value.
    /// </summary>
    public decimal TotalAreaM2 => AreaM2 * Quantity;

    /// <summary>
    /// This replaces the generated member printing so that TotalAreaM2 appears in the output. Inner
    /// and Shape are left out when they are null.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Code = ").Append(Code)
            .Append(", Position = ").Append(Position)
            .Append(", FieldNo = ").Append(FieldNo)
            .Append(", WidthMm = ").Append(WidthMm)
            .Append(", HeightMm = ").Append(HeightMm)
            .Append(", Quantity = ").Append(Quantity)
            .Append(", AreaM2 = ").Append(AreaM2)
            .Append(", PaneNo = ").Append(PaneNo)
            .Append(", TotalAreaM2 = ").Append(TotalAreaM2);

        if (Inner is { } inner)
        {
            builder.Append(", Inner = ").Append(inner);
        }

        if (Shape is not null)
        {
            builder.Append(", Shape = ").Append(Shape);
        }

        return true;
    }
}

/// <summary>Итог по коду стекла: количество стёкол и общая площадь, м².</summary>
public sealed record GlassOrderTotal(string Code, int Panes, decimal AreaM2);

/// <summary>Заказ стекла: строки по позициям и итоги по кодам стекла.</summary>
public sealed record GlassOrder(
    IReadOnlyList<GlassOrderLine> Lines,
    IReadOnlyList<GlassOrderTotal> Totals)
{
    public int Panes => Totals.Sum(t => t.Panes);

    public decimal AreaM2 => Totals.Sum(t => t.AreaM2);

    /// <exception cref="ArgumentNullException">Входная коллекция не задана.</exception>
    /// <remarks>Стекло без ширины или высоты, а также с нулевым количеством пропускается;
    /// позиции с нулевым количеством изделий не учитываются.</remarks>
    public static GlassOrder Build(IEnumerable<PositionBom> positions)
    {
        ArgumentNullException.ThrowIfNull(positions);

        // Positions with zero or negative quantity are dropped, and so are glass lines missing
        // either size or with zero quantity. The later `.Value` reads rely on this filter having
        // rejected null sizes.
        var lines = positions
            .Where(p => p.Quantity > 0)
            .SelectMany(p => p.Bom.InGroup(BomGroup.Glass)
                .Where(l => l.WidthMm > 0 && l.HeightMm > 0 && l.Quantity > decimal.Zero)
                .Select(l => new GlassOrderLine(
                    l.Code.Trim(),
                    p.Position,
                    l.ElementNo,
                    l.WidthMm.Value,
                    l.HeightMm.Value,
                    (int)Math.Ceiling(l.Quantity) * p.Quantity,
                    l.AreaM2 ?? l.WidthMm.Value * l.HeightMm.Value / 1_000_000m,
                    l.PaneNo)
                {
                    Inner = l is not null && l.InnerWidthMm is { } iw && l.InnerHeightMm is { } ih ? (iw, ih) : null,
                    Shape = l.GlassShape,
                }))
            .OrderBy(l => l.Code, StringComparer.OrdinalIgnoreCase)
            .ThenBy(l => l.Position)
            .ThenBy(l => l.FieldNo)
            .ThenBy(l => l.PaneNo)
            .ToList();

        // Codes that differ only by case are merged into one total, and the first line's spelling
        // is used. Because lines are already sorted by code, the totals come out in code order
        // too.
        var totals = lines
            .GroupBy(l => l.Code, StringComparer.OrdinalIgnoreCase)
            .Select(g => new GlassOrderTotal(
                g.First().Code,
                g.Sum(l => l.Quantity),
                g.Sum(l => l.TotalAreaM2)))
            .ToList();

        return new GlassOrder(lines, totals);
    }
}
