using RalraRa.Core.Pricing;

namespace RalraRa.Core.Bom;

/// <summary>Строка спецификации материалов.</summary>
public sealed record BomLine
{
    public required BomGroup Group { get; init; }
    public required BomElement Element { get; init; }
    /// <summary>Номер элемента в BOM, если он есть.</summary>
    public int? ElementNo { get; init; }
    /// <summary>Номер стеклопакета, если он есть.</summary>
    public int? PaneNo { get; init; }
    /// <summary>Стороны элемента.</summary>
    public MemberSides Sides { get; init; } = MemberSides.None;
    public required string Code { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? ColorCode { get; init; }
    /// <summary>Геометрическая длина одной детали (для погонных элементов), мм.</summary>
    public decimal? LengthMm { get; init; }
    public decimal? AngleStartDeg { get; init; }
    public decimal? AngleEndDeg { get; init; }
    public decimal? WidthMm { get; init; }
    public decimal? HeightMm { get; init; }
    public decimal? AreaM2 { get; init; }
    /// <summary>
    /// Kept apart from AreaM2 so that the priced area can differ from the geometric area.
    /// </summary>
    public decimal? BillableAreaM2 { get; init; }
    /// <summary>Количество в единицах Unit. Не путать с LengthMm.</summary>
    public required decimal Quantity { get; init; }
    public required BomUnit Unit { get; init; }
    public Money? PiecePrice { get; init; }
    /// <summary>Стоимость строки: цена за единицу, умноженная на количество.</summary>
    public Money? TotalPrice => PiecePrice?.Multiply(Quantity);
    /// <summary>
    /// Null when LengthMm is null. For example, a length of 1200 mm with Quantity 4 gives 4800 mm.
    /// </summary>
    public decimal? TotalLengthMm => LengthMm * Quantity;
    /// <summary>Высота ручки, мм.</summary>
    public decimal? HandleHeightMm { get; init; }
    /// <summary>Сторона ручки.</summary>
    public MemberSides HandleSide { get; init; } = MemberSides.None;
    /// <summary>Начало и конец обработки профиля, мм.</summary>
    public decimal? MachiningStartMm { get; init; }
    /// <summary>
    /// Together with MachiningStartMm, this gives the machined span along the profile.
    /// </summary>
    public decimal? MachiningEndMm { get; init; }
    /// <summary>Внутренние размеры, мм.</summary>
    public decimal? InnerWidthMm { get; init; }
    public decimal? InnerHeightMm { get; init; }
    /// <summary>Форма стеклопакета.</summary>
    public string GlassShape { get; init; } = string.Empty;
}
