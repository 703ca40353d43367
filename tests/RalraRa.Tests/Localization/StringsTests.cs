/*
 * Checks the localized resources behind Strings. The key list comes by reflection from its public
 * static string properties. Each language in AppLanguages.All is loaded without parent fallback
 * and compared with the invariant set, checked as a composite format and checked for a distinct
 * lookup. A theory pins what AppLanguages.Normalize returns.
 */
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using RalraRa.Localization;

namespace RalraRa.Tests.Localization;

public class StringsTests
{
    private static readonly string[] Keys = typeof(Strings)
        .GetProperties(BindingFlags.Public | BindingFlags.Static)
        .Where(p => p.PropertyType == typeof(string))
        .Select(p => p.Name)
        .ToArray();

    /// <summary>
    /// Collects the distinct argument indexes of format items such as {0} or {1:N2}, sorted so that
    /// texts compare regardless of order or repetition. For example, "{1} of {0:N2} {1}" gives
    /// ["0","1"].
    /// </summary>
    private static string[] Placeholders(string text) =>
        Regex.Matches(text, @"\{(\d+)[^}]*\}").Select(m => m.Groups[1].Value).Distinct().Order().ToArray();

    [Fact]
    public void EveryDesignerKeyHasTextWithTheNeutralPlaceholdersInEachLanguage()
    {
        Assert.NotEmpty(Keys);
        var neutral = Strings.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, false)!;
        var problems = new List<string>();
        foreach (var code in AppLanguages.All)
        {
            // Without parents, so a key missing from a satellite is not hidden by the English text.
            var set = Strings.ResourceManager.GetResourceSet(CultureInfo.GetCultureInfo(code), true, false);
            Assert.True(set is not null, $"no resources for {code}");
            foreach (var key in Keys)
            {
                var text = set.GetString(key);
                if (string.IsNullOrWhiteSpace(text))
                    problems.Add($"{code}: {key} missing");
                else if (!Placeholders(text).SequenceEqual(Placeholders(neutral.GetString(key)!)))
                    problems.Add($"{code}: {key} placeholders differ");
            }
        }
        // Problems are gathered first, so one failure lists every missing or mismatched key in
        // every language.
        Assert.Empty(problems);
    }

    [Fact]
    public void EveryTextFormatsWithPlaceholdersFromZeroWithoutGaps()
    {
        var problems = new List<string>();
        foreach (var code in AppLanguages.All)
        {
            var set = Strings.ResourceManager.GetResourceSet(CultureInfo.GetCultureInfo(code), true, false)!;
            foreach (var key in Keys)
            {
                var text = set.GetString(key);
                // {advance} tokens are filled by QuoteTerms.Fill, not by string.Format.
                if (text is null || text.Contains("{advance")) continue;
                var count = Placeholders(text).Length;
                // Indexes must run from 0 to count−1: {0} and {2} give a count of 2 but a max of
                // 2, which is a gap. A text without placeholders yields a null max and passes.
                if (Placeholders(text).Select(int.Parse).Max(n => (int?)n) is { } max && max != count - 1)
                    problems.Add($"{code}: {key} skips a placeholder");
                // Formats with count null arguments, so a stray brace or an index past the count
                // throws FormatException.
                try { string.Format(CultureInfo.InvariantCulture, text, new object[count]); }
                catch (FormatException) { problems.Add($"{code}: {key} is no valid format"); }
            }
        }
        Assert.Empty(problems);
    }

    [Fact]
    public void ResourceManagerPicksTheRequestedLanguage()
    {
        var texts = AppLanguages.All.Select(code =>
            Strings.ResourceManager.GetString(nameof(Strings.Common_Save), CultureInfo.GetCultureInfo(code)));
        // One distinct Save text per language shows that no culture fell back to another
        // language's text.
        Assert.Equal(AppLanguages.All.Count, texts.Distinct().Count());
    }

    [Theory]
    [InlineData("de", "en")]
    [InlineData(null, "en")]
    [InlineData("ka-GE", "ka")]
    [InlineData("RU", "ru")]
    public void NormalizeMapsToASupportedCode(string? code, string expected)
        => Assert.Equal(expected, AppLanguages.Normalize(code));
}
