namespace RalraRa.Core.Catalog.Import;

using RalraRa.Core.Catalog;
using RalraRa.Core.Pricing;

/// <summary>Один готовый к применению профиль (из строки «Ведомость» или распакованный лист).</summary>
public sealed record ProfileImportItem(
    int Row,
    string SystemCode,
    string Code,
    string Name,
    ProfileRole Role,
    decimal FaceWidthMm,       // мм (полная «ширина по грани»)
    decimal DepthMm,           // мм
    decimal WeightKgPerM,      // кг/м
    Money Price,
    PriceUnit PriceUnit,
    string ReinforcementCode,  // "" — не задано
    bool IsNew,
    bool MakeDefault = false); // «сделать этот профиль рамочным по умолчанию» (из листа «Профили»)

/// <summary>Одна успешно разобранная строка таблицы цен.</summary>
public sealed record PriceImportItem(
    int Row,
    PriceTargetType Type,
    string SystemCode,
    string Code,
    Money Price,
    PriceUnit? PriceUnit);

/// <summary>Одна успешно собранная строка схемы остекления (пакета).</summary>
public sealed record GlazingImportItem(
    int Row,
    string SystemCode,
    decimal FromMm,
    decimal ToMm,
    string BeadCode,
    string InnerGasketCode,
    string OuterGasketCode);

/// <summary>Результат разбора файла: что будет применено + что отброшено.</summary>
public sealed class CatalogImportPlan
{
    /// <summary>
    /// The lists are stored as given, not copied; the plan reflects any later change to them by the
    /// caller.
    /// </summary>
    public CatalogImportPlan(
        IReadOnlyList<ProfileImportItem> profiles,
        IReadOnlyList<PriceImportItem> prices,
        IReadOnlyList<ImportError> errors,
        int rejectedRowCount,
        IReadOnlyList<GlazingImportItem>? glazing = null)
    {
        Profiles = profiles;
        Prices = prices;
        Errors = errors;
        RejectedRowCount = rejectedRowCount;
        // A null glazing list becomes an empty array, so Glazing and GlazingSystems never need
        // null checks.
        Glazing = glazing ?? Array.Empty<GlazingImportItem>();
    }

    /// <summary>
    /// Profiles, Prices and Glazing hold only accepted rows; failed rows appear only in Errors.
    /// </summary>
    public IReadOnlyList<ProfileImportItem> Profiles { get; }
    public IReadOnlyList<PriceImportItem> Prices { get; }
    public IReadOnlyList<GlazingImportItem> Glazing { get; }

    /// <summary>Все системы, на которые есть данные в листе «Остекление» (для дозаполнения сессии).</summary>
    public IReadOnlyList<string> GlazingSystems =>
        Glazing.Select(g => g.SystemCode).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>Человекочитаемые строки сообщений; строки с ошибками в план не попадают.</summary>
    public IReadOnlyList<ImportError> Errors { get; }

    /// <summary>Сколько строк/блоков отброшено из-за ошибок.</summary>
    public int RejectedRowCount { get; }

    /// <summary>
    /// Every profile counts toward exactly one of ProfilesToAdd or ProfilesToUpdate, so the two
    /// always sum to Profiles.Count.
    /// </summary>
    public int ProfilesToAdd => Profiles.Count(p => p.IsNew);
    public int ProfilesToUpdate => Profiles.Count(p => !p.IsNew);
    /// <summary>
    /// Counts each accepted item once across all three lists; e.g. 3 profiles, 10 prices and 2
    /// glazing rows give 12 + 3 = 15. Rejected rows are counted separately in RejectedRowCount.
    /// </summary>
    public int ValidRowCount => Profiles.Count + Prices.Count + Glazing.Count;
}
