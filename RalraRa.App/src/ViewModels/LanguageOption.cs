using RalraRa.App.Localization;
using RalraRa.Localization;

namespace RalraRa.App.ViewModels;

public sealed record LanguageOption(string Code, string DisplayName)
{
    public static IReadOnlyList<LanguageOption> All(Loc loc)
    {
        ArgumentNullException.ThrowIfNull(loc);
        // Builds one option per code in AppLanguages.All, keeping that order; the display name
        // comes from the "Language_{code}" entry of the current language.
        return AppLanguages.All.Select(code => new LanguageOption(code, loc[AppLanguages.DisplayNameKeyPrefix + code])).ToList();
    }
}
