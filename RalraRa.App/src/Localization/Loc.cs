using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;
using RalraRa.Localization;

namespace RalraRa.App.Localization;

/// <summary>
/// Источник переводов интерфейса: индексатор Loc["Key"] для XAML/кода, Enum*Text — имена
/// справочников domain, ValidationError/PositionFailure — тексты собранных объектов.
/// INotifyPropertyChanged + LanguageChanged: язык меняется прямо из настроек, без рестарта.
/// </summary>
public sealed class Loc : INotifyPropertyChanged
{
    /// <summary>
    /// Single shared instance so XAML bindings and code read the same culture and receive the same
    /// change events.
    /// </summary>
    public static Loc Instance { get; } = new();

    /// <summary>
    /// Starts in the default application language until SetLanguage is called from the settings.
    /// </summary>
    public CultureInfo Culture { get; private set; } = CultureInfo.GetCultureInfo(AppLanguages.Default);

    /// <summary>
    /// Private so that no second instance can hold a different culture than the bindings observe.
    /// </summary>
    private Loc()
    {
    }

    /// <summary>Код языка текущей культуры интерфейса.</summary>
    public string Language => Culture.Name;

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler? LanguageChanged;

    /// <summary>Перевод по ключу; нет ключа — сам ключ в скобках, чтобы не встречать пустоты.</summary>
    public string this[string key] => Strings.ResourceManager.GetString(key, Culture) ?? $"[{key}]";

    /// <summary>
    /// Formats with the interface culture, not the thread culture, so numbers and dates follow the
    /// chosen language.
    /// </summary>
    public string Format(string key, params object[] args) => string.Format(Culture, this[key], args);

    /// <summary>
    /// Some texts are read by number. Numbers fall under the hidden-strings rule: no number is
    /// mapped to a named key, so the number itself is the key looked up.
    /// </summary>
    public string this[int key] => this[key.ToString(CultureInfo.InvariantCulture)];

    public string Format(int key, params object[] args) => Format(key.ToString(CultureInfo.InvariantCulture), args);

    /// <summary>Separator of the lists the App joins into one line.</summary>
    public const string ListSeparator = Keys.ListSeparator;

    // Keys read as Loc members; they point at the resource names.
    public const string Sidebar_Settings = "Menu_Settings";
    public const string CustomerAdd = "Editor_Customer_Add";
    public const string CustomerEdit = "Editor_Customer_Edit";
    public const string InvalidEmail = "Validation_InvalidEmail";

    /// <summary>
    /// Resource key is "Enum_", the enum type name and the value name, e.g. a value Left of a type
    /// Side looks up "Enum_Side_Left", as the resources name them.
    /// </summary>
    public string EnumText(Enum value) => this[$"Enum_{value.GetType().Name}_{value}"];

    /// <summary>Пункты списка для всех значений перечисления с переведёнными именами.</summary>
    public IReadOnlyList<Option<TEnum>> EnumOptions<TEnum>() where TEnum : struct, Enum =>
        Enum.GetValues<TEnum>().Select(value => new Option<TEnum>(value, EnumText(value))).ToList();

    /// <summary>Текст ошибки валидации: перечисления, вложенные ошибки и наборы материалов среди аргументов тоже переводятся.</summary>
    public string Text(ValidationError error) =>
        Format(error.MessageKey, error.Args.Select(TranslateArg).ToArray());

    /// <summary>Вопрос о замене материалов для несобранных позиций.</summary>
    public string FailuresQuestion(IReadOnlyCollection<PositionFailure> failures) =>
        Format("Order_PositionsFailedQuestion", failures.Count, string.Join("\n", failures.Select(f => "  • " + Text(f.ToWarning()))));

    /// <summary>Вопрос о позициях с незакреплёнными материалами.</summary>
    public string UnpinnedQuestion(IReadOnlyCollection<UnpinnedPosition> unpinned) =>
        Format("Order_UnpinnedQuestion", unpinned.Count, string.Join("\n", unpinned.Select(u => "  • " + Text(u.ToWarning()))));

    /// <summary>Вопрос о нарушенных правилах остекления: по строке на каждое замечание каждой позиции.</summary>
    public string GlassRulesQuestion(IReadOnlyCollection<GlassRuleWarning> warnings) =>
        Format("Order_GlassRulesQuestion", warnings.Count, string.Join("\n", warnings.SelectMany(w =>
            w.Issues.Select(issue => "  • " + Format("Order_GlassRuleLine", w.Position, Format(issue.MessageKey, issue.Args.ToArray()))))));

    /// <summary>Объединённый вопрос диалога: несобранное и незакреплённое в один проход.</summary>
    public string? PositionsQuestion(IReadOnlyCollection<PositionFailure> failures, IReadOnlyCollection<UnpinnedPosition> unpinned)
    {
        // Failures come first and unpinned positions second, separated by a blank line.
        var parts = new List<string>();

        if (failures.Count > 0) parts.Add(FailuresQuestion(failures));

        if (unpinned.Count > 0) parts.Add(UnpinnedQuestion(unpinned));

        // Null rather than an empty string tells the caller there is nothing to ask.
        return parts.Count == 0 ? null : string.Join("\n\n", parts);
    }

    /// <summary>Список закреплённых позиций: переведённое название и код позиции.</summary>
    public string PinsText(IEnumerable<PinnedItem> pins) =>
        string.Join(", ", pins.Select(p => Format("Order_PinItem", PinText(p), p.Code ?? this["Common_None"])));

    /// <summary>
    /// Any other pin type throws, so a new pinned kind must be added here before it can be listed.
    /// </summary>
    private string PinText(PinnedItem p) => p switch
    {
        PinnedProfile profile => EnumText(profile.Role),
        PinnedHardware hardware => EnumText(hardware.Kind),
        PinnedReinforcement reinforcement => Format("Order_PinReinforcement", reinforcement.ProfileCode),
        _ => throw new ArgumentOutOfRangeException(nameof(p), p, null)
    };

    /// <summary>
    /// Arguments that are not enums, errors or material sets pass through unchanged for
    /// string.Format to render in the interface culture.
    /// </summary>
    private object TranslateArg(object arg) => arg switch
    {
        Enum value => EnumText(value),
        ValidationError nested => Text(nested),
        UnpinnedMaterials materials => string.Join(", ", materials.Roles.Select(role => EnumText(role))
            .Concat(materials.Hardware.Select(kind => EnumText(kind)))
            .Concat(materials.ReinforcedProfiles.Select(code => Format("Order_PinReinforcement", code)))),
        IEnumerable<ValidationError> errors => string.Join("; ", errors.Select(Text)),
        _ => arg
    };

    /// <summary>Меняет язык на лету: культура Loc-индексатора и uiCulture потоков, затем события привязкам.</summary>
    public void SetLanguage(string code)
    {
        var culture = CultureInfo.GetCultureInfo(AppLanguages.Normalize(code));
        Culture = culture;
        // Sets the UI culture of the calling thread; threads created later take the default set on
        // the next line.
        CultureInfo.CurrentUICulture = culture;

        CultureInfo.DefaultThreadCurrentUICulture = culture;
        // "Item[]" tells WPF that every indexer binding such as Loc[Key] must be refreshed.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Language)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Culture)));
        // Raised last so that handlers already see the new culture and refreshed bindings.
        LanguageChanged?.Invoke(this, EventArgs.Empty);
    }
}
