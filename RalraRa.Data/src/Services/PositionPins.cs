using RalraRa.Core.Common;
using RalraRa.Core.Constructions;

namespace RalraRa.Data.Services;

/// <summary>Пиновете на една позиция заедно с причините (<c>Reasons</c>).</summary>
public sealed record PositionPins(
    int ItemId,
    int Position,
    string Name,
    IReadOnlyList<PinnedItem> Pins,
    IReadOnlyList<ValidationError> Reasons);
