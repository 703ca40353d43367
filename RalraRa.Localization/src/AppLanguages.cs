namespace RalraRa.Localization;

/// <summary>
/// The interface and document languages the program offers; each has a "Language_{code}" text.
/// </summary>
public static class AppLanguages
{
    /// <summary>English is the neutral resource language and the fallback.</summary>
    public const string Default = "en";

    /// <summary>Resource key prefix of a language's display name, followed by its code.</summary>
    public const string DisplayNameKeyPrefix = "Language_";

    /// <summary>Language codes in the order they are offered.</summary>
    public static IReadOnlyList<string> All { get; } = [Default, "ka", "ru"];

    /// <summary>
    /// Reduces a code or culture name ("RU", "ka-GE") to a supported two-letter code; anything
    /// else, empty included, gives the default.
    /// </summary>
    public static string Normalize(string? code)
    {
        var language = code?.Trim().Split('-', '_')[0].ToLowerInvariant();
        return All.FirstOrDefault(l => l == language) ?? Default;
    }
}
