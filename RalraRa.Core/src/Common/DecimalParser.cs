/*
 * Parses typed decimals that use either a comma or a point as separator, and formats decimals in
 * invariant culture.
 */
using System.Globalization;

namespace RalraRa.Core.Common;

/// <summary>User input decimals may use a comma: one grouping/decimal point is accepted.</summary>
public static class DecimalParser
{
    public static bool TryParse(string? text, out decimal value)
    {
        value = 0m;
        if (string.IsNullOrWhiteSpace(text)) return false;
        string normalized = text.Trim().Replace(" ", string.Empty).Replace("\u00A0", string.Empty);
        // More than one separator is rejected, so "1.234,5" fails rather than being guessed at.
        if (normalized.Count(c => c is '.' or ',') > 1) return false;
        normalized = normalized.Replace(',', '.');
        return decimal.TryParse(normalized, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
            CultureInfo.InvariantCulture, out value);
    }
    /// <summary>
    /// Up to twelve fractional digits, with trailing zeros dropped: 2.50m gives "2.5".
    /// </summary>
    public static string Format(decimal value) => value.ToString("0.############", CultureInfo.InvariantCulture);
}
