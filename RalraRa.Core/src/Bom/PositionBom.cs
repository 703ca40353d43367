namespace RalraRa.Core.Bom;

using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;

/// <summary>A position of the schedule: its bill of materials together with how many units the
/// request carries it for — the bill is the position's one units-1 price, the quantity scales it.</summary>
public sealed record PositionBom(int Position, int Quantity, BillOfMaterials Bom);
