namespace RalraRa.App.Localization;

/// <summary>
/// Пункт выпадающего списка с текстом справочника: Value — машинный код,
/// Display — Loc-перевод для показа.
/// </summary>
public sealed record Option<T>(T Value, string Display)
{
    /// <summary>
    /// Controls that show items without a display member fall back to ToString, so they show the
    /// translated text.
    /// </summary>
    public override string ToString() => Display;
}
