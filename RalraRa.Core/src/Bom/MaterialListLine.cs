namespace RalraRa.Core.Bom;

/// <summary>Строка сводного списка материалов: группа, код, наименование, единица,
/// количество и номера позиций, в которых материал встречается.</summary>
public sealed record MaterialListLine(
    BomGroup Group,
    string Code,
    string Name,
    BomUnit Unit,
    decimal Quantity,
    IReadOnlyList<int> Positions);
