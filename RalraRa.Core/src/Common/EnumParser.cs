namespace RalraRa.Core.Common;

/// <summary>
/// Parses an enum from persisted text. Matching is case-insensitive on the member name; a value
/// that is not recognised is a failure, not a silent default.
/// Blank input likewise fails, so the caller picks its own fallback explicitly.
/// </summary>
public static class EnumParser
{
    public static bool TryParse<TEnum>(string? text, out TEnum value) where TEnum : struct, Enum
    {
        value = default;
        if (string.IsNullOrWhiteSpace(text)) return false;
        string trimmed = text.Trim();
        // Only member names match; numeric text such as "3" fails even where Enum.Parse would take
        // it.
        string? match = Enum.GetNames<TEnum>().FirstOrDefault(n => string.Equals(n, trimmed, StringComparison.OrdinalIgnoreCase));
        if (match is null) return false;
        value = Enum.Parse<TEnum>(match);
        return true;
    }
}
