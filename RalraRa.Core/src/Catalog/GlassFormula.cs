using System.Globalization;
using System.Text.RegularExpressions;

namespace RalraRa.Core.Catalog;

/// <summary>Reads the total thickness of a glass pack from its formula, e.g. "4-16-4" → 24.</summary>
public static partial class GlassFormula
{
    public static decimal? ThicknessOf(string? formula)
    {
        if (string.IsNullOrWhiteSpace(formula))
        {
            return null;
        }

        var total = 0m;
        // Splits on '-', '/', 'x', '+' or '×' with any spaces around them, so "4 x 16 x 4" reads
        // like "4-16-4".
        foreach (var part in Separators().Split(formula.Trim()))
        {
            // A layer is a number with optional trailing letters, e.g. "16Ar" → 16; any layer that
            // does not fit makes the whole formula unreadable and gives null.
            var match = Layer().Match(part.Trim());
            if (!match.Success)
            {
                return null;
            }

            // A decimal comma is accepted: "44,2" is treated as "44.2".
            var digits = match.Groups["number"].Value.Replace(',', '.');
            var laminated = Laminated().Match(digits);
            if (laminated.Success)
            // A laminated layer "44.2" is two 4 mm glasses with two foils
            // between them.
            {
                // "44.2" → 4 + 4 + 2 × 0.38 = 8.76 mm.
                total += Digit(laminated, "a") + Digit(laminated, "b")
                       + Digit(laminated, "foils") * FoilMm;
            }
            else
            {
                total += decimal.Parse(digits, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
            }
        }

        // A formula that sums to zero, e.g. "0-0", counts as unreadable.
        return total > 0 ? total : null;
    }

    /// <summary>Whether the formula and the explicit thickness disagree — a warning in the catalog UI, never blocking.</summary>
    public static bool Contradicts(Glass glass)
    {
        ArgumentNullException.ThrowIfNull(glass);
        // A formula that cannot be read never counts as contradicting.
        return ThicknessOf(glass.Formula) is { } thickness && thickness != glass.ThicknessMm;
    }

    /// <summary>
    /// Only valid for single-digit groups, which the Laminated pattern guarantees.
    /// </summary>
    private static decimal Digit(Match match, string group) => match.Groups[group].Value[0] - '0';

    // 0,38 mm: what one interlayer foil of a laminated glass measures.
    public const decimal FoilMm = 0.38m;

    [GeneratedRegex(@"\s*[-/x+×]\s*", RegexOptions.IgnoreCase)]
    private static partial Regex Separators();

    [GeneratedRegex(@"^(?<number>\d+(?:[.,]\d+)?)\s*[A-Za-z]*$")]
    private static partial Regex Layer();

    // "44.2" and "33.1": the two glasses' thicknesses as single digits, then
    // the number of foils. A bare fractional mm value like "3.5" has no
    // second leading digit and falls through to the plain parse.
    [GeneratedRegex(@"^(?<a>\d)(?<b>\d)\.(?<foils>\d)$")]
    private static partial Regex Laminated();
}
