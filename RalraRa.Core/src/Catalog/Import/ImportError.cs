namespace RalraRa.Core.Catalog.Import;

/// <summary>
/// Одна ошибка импорта из XLSX: лист, строка (1-based), колонка (буква/имя),
/// ключ сообщения и исходное значение.
/// </summary>
public sealed record ImportError(
    ImportSheet Sheet,
    int Row,
    string Column,
    string MessageKey,
    string? Value = null);
