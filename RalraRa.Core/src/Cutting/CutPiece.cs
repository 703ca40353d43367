namespace RalraRa.Core.Cutting;

/// <summary>
/// What a cut piece is for: order, position and its copy, the element and side, the handle height
/// and the machining span, as printed on the cutting card.
/// </summary>
public sealed record CutPieceLabel(string OrderNumber, int Position, int Copy, int CopyCount,
    Bom.BomElement Element, int? ElementNo, Bom.MemberSides Sides, decimal? HandleHeightMm, int? PaneNo)
{
    public decimal? MachiningStartMm { get; init; }
    public decimal? MachiningEndMm { get; init; }
}

/// <summary>One piece to cut: its length and the angles of both ends, in degrees.</summary>
public sealed record CutPiece(decimal LengthMm, decimal AngleStartDeg, decimal AngleEndDeg,
    CutPieceLabel? Label = null);

/// <summary>A piece laid on a bar: its cut number and where it starts on the bar.</summary>
public sealed record PlacedPiece(int Number, CutPiece Piece, decimal PositionMm);

/// <summary>A stored offcut offered to the optimiser as a bar of its own.</summary>
public sealed record StockOffcut(int Id, CutGroupKey Key, decimal LengthMm, string? SourceOrderNumber);
