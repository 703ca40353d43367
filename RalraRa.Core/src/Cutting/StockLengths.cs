using System.Globalization;
using RalraRa.Core.Common;
using RalraRa.Core.Defaults;

namespace RalraRa.Core.Cutting;

/// <summary>
/// <c>AppSettings.StockBarLengths</c> — semicolon-separated mm text. Parsed once into a canonical, deduplicated, saw-free
/// list the moment the plan computes; everything downstream — solver, waiting list, viewmodel, tests — works on the list.
/// </summary>
public static class StockLengths
{
    /// <summary>
    /// Inclusive bounds used by Validate; Parse ignores them and keeps any positive length.
    /// </summary>
    public const decimal MinLengthMm = 1000m;
    public const decimal MaxLengthMm = 12000m;

    /// <summary>The factory standard — offered by New-database setup behind a non-binding note, never silently written.</summary>
    public static readonly string Default = Format([DomainDefaults.StockBarLengthMm]);

    /// <summary>
    /// Space and tab separate like ';', so "6000 6500" and "6000;6500" give the same list.
    /// </summary>
    private static readonly char[] Separators = [';', ' ', '\t'];

    /// <summary>Parses the setting: splits on ';' and whitespace, trims, reads each token via <see cref="DecimalParser.TryParse"/> (a ',' typed where '.' belongs is still a length), drops what fails and what is not positive, deduplicates, orders ascending. Empty or all-invalid input → an empty list; the caller then raises <c>Cutting.State.NoStockLengths</c>. Never throws.</summary>
    public static IReadOnlyList<decimal> Parse(string? text)
    {
        // Parse is looser than Validate: "500; 6000; abc; 6000" yields [500, 6000], while Validate
        // rejects it. Callers relying on range must validate first.
        return Split(text)
            .Select(part => DecimalParser.TryParse(part, out var value) ? value : (decimal?)null)
            .Where(value => value is > 0m)
            .Select(value => value!.Value)
            .Distinct()
            .Order()
            .ToList();
    }

    /// <summary>The canonical text for the setting — the form the settings screen writes back after a tolerant read. Invariant culture.</summary>
    public static string Format(IEnumerable<decimal> lengths) => string.Join("; ", lengths.Distinct().Order().Select(l => l.ToString("0.###", CultureInfo.InvariantCulture)));

    /// <summary>The settings screen normalizes a valid value to the canonical text in one motion: when the text is valid, write back the <see cref="Format"/>ed result; otherwise leave the typed text untouched (validation will block the save anyway).</summary>
    public static string Normalize(string? text)
    {
        // Invalid text is returned exactly as typed so the user can correct it; null becomes
        // empty.
        if (Validate(text) is not null) return text ?? string.Empty;
        return Format(Parse(text));
    }

    /// <summary>The Save-time check: at least one token must be present and every token readable and inside 1..12 m (anything else blocks the save; no silent rewrite of what was typed).</summary>
    public static ValidationError? Validate(string? text, string field = "StockBarLengths")
    {
        var tokens = Split(text).ToList();
        // Blank or separator-only text counts as missing rather than out of range.
        if (tokens.Count == 0) return new(field, "Validation_Required");

        // Stops at the first bad token and reports one error for the whole field with the allowed
        // range as args.
        foreach (var token in tokens)
            if (!DecimalParser.TryParse(token, out var value) || value < MinLengthMm || value > MaxLengthMm)
                return new(field, "Validation_StockLengths", new object[] { MinLengthMm, MaxLengthMm });

        return null;
    }

    /// <summary>
    /// RemoveEmptyEntries drops the gaps left by repeated separators such as "6000;;6500".
    /// </summary>
    private static IEnumerable<string> Split(string? text) => (text ?? string.Empty).Split(Separators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
}
