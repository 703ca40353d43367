using System;
using System.Collections.Generic;
using System.Globalization;

namespace RalraRa.Core.Orders;

/// <summary>
/// Format of the person-facing order number: <c>2026-0042</c> —
/// four-digit year, sequence within it; the sequence is four digits as
/// well (<see cref="Format"/>).
/// </summary>
public static class OrderNumbers
{
    /// <summary>
    /// A number: the year and the year's sequence, each over four digits;
    /// longer sequences still print in full.
    /// </summary>
    public static string Format(int year, int sequence) =>
        string.Create(CultureInfo.InvariantCulture, $@"{year:D4}-{sequence:D4}");

    /// <summary>
    /// Splits a formatted number back into year and sequence; false for
    /// a number outside the scheme of <see cref="Format"/>.
    /// </summary>
    public static bool TryParse(string number, out int year, out int sequence)
    {
        // The out values are zero whenever the result is false.
        year = 0;
        sequence = 0;
        // Four digits, a dash, then at least four digits of sequence.
        if (number is null || number.Length < 9 || number[4] != '-')
        {
            return false;
        }
        // NumberStyles.None rejects signs and spaces, so only plain digits pass; a sequence too
        // long for int fails.
        return int.TryParse(number.AsSpan(0, 4), NumberStyles.None,
                CultureInfo.InvariantCulture, out year) &&
            int.TryParse(number.AsSpan(5), NumberStyles.None,
                CultureInfo.InvariantCulture, out sequence) && sequence > 0;
    }

    /// <summary>
    /// The next sequence within the given year's existing numbers;
    /// unreadable numbers are skipped.
    /// </summary>
    public static string Next(int year, IEnumerable<string> existingNumbers)
    {
        ArgumentNullException.ThrowIfNull(existingNumbers);
        int max = 0;
        foreach (string number in existingNumbers)
        {
            // Numbers of other years, and unreadable ones, do not raise the maximum; with none
            // found the sequence starts at 1.
            if (TryParse(number, out int y, out int seq) && y == year && seq > max)
            {
                max = seq;
            }
        }
        // A year's first number is therefore 0001, e.g. 2026-0001.
        return Format(year, max + 1);
    }

    /// <summary>
    /// The beginning every number of the year starts with, for prefix
    /// search.
    /// </summary>
    public static string YearPrefix(int year) =>
        string.Create(CultureInfo.InvariantCulture, $@"{year:D4}-");
}
