using System;
using System.Collections.Generic;
using System.Linq;

namespace RalraRa.Core.Orders;

/// <summary>
/// Τιμή πελάτη ανά γραμμή.
/// </summary>
public sealed record CustomerPrices(IReadOnlyList<OrderLine> Lines) {

    /// <summary>
    /// Το άθροισμα των γραμμών.
    /// </summary>
    public decimal Subtotal => Lines.Sum(l => l.Total);
}

/// <summary>
/// Υπολογίζει τις τιμές πελάτη: όλες οι γραμμές πολλαπλασιάζονται με το ίδιο ποσοστό
/// προσαύξησης, και όποια διαφορά μείνει από το προσαυξημένο σύνολο της παραγγελίας
/// μπαίνει σε μία μόνο γραμμή με προσαύξηση. Αν δεν υπάρχει τέτοια γραμμή, οι τιμές
/// μένουν όπως είναι.
/// </summary>
public static class CustomerPriceCalculator {
    /// <summary>
    /// <paramref name="totals"/> είναι τα σύνολα της παραγγελίας· η διαφορά του
    /// <see cref="OrderTotals.AfterMarkup"/> από το άθροισμα των προσαυξημένων γραμμών
    /// κατανέμεται ως εξής, ξεκινώντας από την τελευταία γραμμή: πρώτα δοκιμάζεται
    /// αλλαγή της τιμής μονάδας σε γραμμή όπου η διαφορά ανά μονάδα είναι ακριβής σε
    /// λεπτά και δεν κάνει την τιμή μονάδας αρνητική· αλλιώς η διαφορά γράφεται ως
    /// διόρθωση στην πρώτη γραμμή που δεν περνά στα μείον.
    ///
    /// <paramref name="adjustable"/> ορίζει ποιες γραμμές επιτρέπεται να αλλάξουν·
    /// χωρίς αυτό όλες οι γραμμές με προσαύξηση και θετική ποσότητα είναι υποψήφιες.
    /// </summary>
    public static CustomerPrices Calculate(
        IReadOnlyList<OrderLine> lines,
        decimal markupPercent,
        OrderTotals totals,
        IReadOnlyList<bool>? adjustable = null) {
        ArgumentNullException.ThrowIfNull(lines);
        ArgumentNullException.ThrowIfNull(totals);

        OrderLine[] result = lines
            .Select(l => l.WithMarkup(markupPercent))
            .ToArray();

        // The difference comes from each line being rounded after markup while totals.AfterMarkup
        // may round once on the sum; it can be positive or negative.
        decimal correction = (totals.AfterMarkup - result.Sum(l => l.Total));
        // Καμία διαφορά: οι τιμές μένουν όπως είναι.
        if (correction == 0m) {
            return new CustomerPrices(result);
        }

        // Υποψήφιες γραμμές, από την τελευταία προς την πρώτη.
        List<int> candidates = Enumerable.Range(0, result.Length)
            .Reverse()
            .Where(i => result[i].Quantity > 0m && result[i].HasMarkup && (adjustable == null || adjustable[i]))
            .ToList();

        foreach (int i in candidates) {
            OrderLine line = result[i];
            // Quantity is above zero for every candidate, so this division cannot divide by zero.
            decimal perUnit = correction / line.Quantity;
            // Only a per-unit change that is already whole cents keeps quantity times unit price
            // equal to the intended total, e.g. 0.06 over 3 units gives 0.02 each, but 0.05 over 3
            // does not.
            if (PriceRounding.Round(perUnit) == perUnit
                && line.UnitPrice + perUnit >= decimal.Zero)
            {
                result[i] = line with {
                    UnitPrice = line.UnitPrice +
                        perUnit,
                };
                return new CustomerPrices(result);
            }
        }

        // With no candidate lines the difference is left unplaced and the line sum stays off from
        // AfterMarkup.
        if (candidates.Count > 0) {
            // The first candidate is the last eligible line; when no line can absorb the
            // correction without going below zero, that last line takes it anyway.
            int target = candidates.FirstOrDefault(c => result[c].Total + correction >= 0m, candidates[0]);
            result[target] = result[target] with {
                Correction = correction,
            };
        }

        return new CustomerPrices(result);
    }
}
