using RalraRa.Core.Cutting;

namespace RalraRa.App.ViewModels.Cutting;

/// <summary>One cut plan row (display-ready strings + the original result).</summary>
public sealed record CuttingGroupRow(
    CutGroupResult Group,
    string KindText,
    string Name,
    int Pieces,
    string NewBarsText,
    int OffcutsUsed,
    string MaterialText,
    string WasteText,
    string WastePercentText,
    int NewOffcuts,
    bool HasTooLong);

/// <summary>One piece detail row inside a selected group.</summary>
public sealed record CuttingPieceRow(
    int Number,
    int Bar,
    string LengthText,
    string AnglesText,
    string PositionText,
    string LabelText);
