namespace RalraRa.App.ViewModels.Catalog;

/// <summary>
/// Строка журнала ошибок импорта из Excel.
/// </summary>
public sealed record ImportErrorRow(string Sheet, int Row, string Column, string Message);
