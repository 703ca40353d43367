using System.Globalization;

namespace RalraRa.Core.Orders;

/// <summary>
/// Which sales terms a quote document prints, and how the advance placeholders are filled in.
/// </summary>
/// <remarks>
/// The order's own terms win when set, otherwise the company's terms, otherwise the default.
/// </remarks>
public static class QuoteTerms
{
    /// <summary>The placeholder for the advance percentage (filled in with the order's value).</summary>
    public const string AdvancePlaceholder = "{advance}";

    /// <summary>The placeholder for the advance amount (filled in with the given amount text).</summary>
    public const string AdvanceAmountPlaceholder = "{advance_amount}";

    /// <summary>The terms one document would print, or <see langword="null"/> for none.</summary>
    public static string? Resolve(string? orderTerms, string? companyTerms, string? defaultTerms)
    {
        // Whitespace-only order terms count as unset and fall through to the company's terms.
        if (!string.IsNullOrWhiteSpace(orderTerms))
            return orderTerms.Trim();
        // Only a null company text falls back to the default; blank company terms yield null, not
        // the default.
        var fallback = companyTerms ?? defaultTerms;
        return string.IsNullOrWhiteSpace(fallback) ? null : fallback.Trim();
    }

    /// <summary>Fills the placeholders into one terms text.</summary>
    public static string Fill(string terms, decimal percent, string amountText, CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(terms);
        // The amount placeholder is replaced first because "{advance" is not a prefix match of
        // "{advance_amount}" only by the closing brace; doing it first keeps the order independent
        // of that. Percent prints up to two decimals, e.g. 30.50 as "30.5".
        return terms
            .Replace(AdvanceAmountPlaceholder, amountText, StringComparison.OrdinalIgnoreCase)
            .Replace(AdvancePlaceholder, percent.ToString("0.##", culture), StringComparison.OrdinalIgnoreCase);
    }
}
