namespace RalraRa.App.ViewModels.Orders;

/// <summary>One line of the order detail's totals block; <see cref="IsGrand"/> marks the grand total line.</summary>
public sealed record TotalLine(string Label, string Value, bool IsGrand = false);
