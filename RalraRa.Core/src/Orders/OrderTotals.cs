using System;
using System.Collections.Generic;

using RalraRa.Core.Pricing;

namespace RalraRa.Core.Orders;

/// <summary>
/// Γενικό τελικό σύνολο παραγγελίας: χονδρική (<see cref="Subtotal"/>)
/// και τιμή πελάτη (<see cref="Total"/>), ανά τρόπο ενσωμάτωσης του ΦΠΑ.
/// </summary>
/// <remarks>
/// Η σειρά είναι σταθερή: άθροισμα όλων των γραμμών, προσαύξηση %, έκπτωση (%/€, χωρίς να
/// περνά το καθαρό υπόλοιπο στα μείον), ΦΠΑ ανά τρόπο ενσωμάτωσης.
/// </remarks>
public sealed record OrderTotals(
    decimal Subtotal,
    decimal Markup,
    decimal AfterMarkup,
    decimal Discount,
    decimal Net,
    VatTerms Vat,
    decimal VatAmount,
    decimal Total)
{
    /// <summary>
    /// Η βάση της προσαύξησης, δηλ. τα σύνολα γραμμής μόνο των γραμμών με προσαύξηση.
    /// Χωρίς ρητή τιμή ισούται με το <see cref="Subtotal"/>.
    /// </summary>
    public decimal MarkupBase { get; init; } = Subtotal;
}

/// <summary>
/// Υπολογισμός ενός <see cref="OrderTotals"/>.
/// </summary>
public static class OrderTotalsCalculator {
    /// <summary>
    /// Το ανώτατο επιτρεπτό ποσοστό προσαύξησης.
    /// </summary>
    public const decimal MaxMarkupPercent = 1000m;

    /// <summary>
    /// Το άθροισμα κάθε γραμμής (σύμφωνα με το <see cref="OrderLine.Total"/>), η
    /// προσαύξηση %, η έκπτωση (%/€, χωρίς να περνά το καθαρό υπόλοιπο στα μείον)
    /// και ο ΦΠΑ (με τον τρόπο που περιγράφεται στο <see cref="VatTerms"/>).
    /// Με <paramref name="markupOfSum"/> η προσαύξηση υπολογίζεται μία φορά πάνω στο
    /// άθροισμα των γραμμών με προσαύξηση· αλλιώς είναι η διαφορά των προσαυξημένων
    /// συνόλων γραμμής από τα αρχικά. Άδεια λίστα γραμμών γυρίζει μηδενικά σύνολα.
    /// </summary>
    public static OrderTotals Calculate(
        IEnumerable<OrderLine> lines,
        OrderTerms terms,
        VatTerms vat,
        bool markupOfSum = false) {
        // Null lines, terms or VAT settings throw here; an empty line list instead falls through
        // and yields all-zero totals.
        ArgumentNullException.ThrowIfNull(lines);
        ArgumentNullException.ThrowIfNull(terms);
        ArgumentNullException.ThrowIfNull(vat);

        decimal markupBase = 0m;
        decimal plainTotal = 0m;
        decimal markedUpTotal = 0m;

        foreach (OrderLine line in lines) {
            if (line.HasMarkup) {
                // Η βάση κρατά το αρχικό σύνολο της γραμμής, το προσαυξημένο άθροισμα
                // το ήδη στρογγυλευμένο σύνολο της γραμμής με την προσαύξηση.
                markupBase += line.Total;
                markedUpTotal += line.WithMarkup(terms.MarkupPercent).Total;
            } else {
                plainTotal += line.Total;
            }
        }

        decimal subtotal = markupBase + plainTotal;
        // Per-line markup sums each line's own rounded result, so it can differ by a cent or so
        // from one rounded markup on the sum; markupOfSum picks the single rounding.
        decimal surcharge = markupOfSum
            ? PriceRounding.Round(markupBase * terms.MarkupPercent / 100m)
            : markedUpTotal - markupBase;
        decimal afterMarkup = subtotal + surcharge;

        decimal discount = terms.DiscountKind switch {
            DiscountKind.Percent => PriceRounding.Round(afterMarkup * terms.DiscountValue / 100m),
            _ => PriceRounding.Round(terms.DiscountValue),
        };
        // Η έκπτωση περιορίζεται ώστε το καθαρό υπόλοιπο να μη γίνεται ποτέ αρνητικό.
        discount = Math.Clamp(discount, 0m, Math.Max(afterMarkup, 0m));
        decimal net = afterMarkup - discount;

        decimal vatAmount;
        decimal total;

        // A disabled VAT or a rate of zero or below adds no VAT, and the total equals net.
        if (!vat.Enabled || vat.RatePercent <= 0m) {
            vatAmount = 0m;
            total = net;
        } else if (vat.Mode == VatMode.IncludedInPrice) {
            // With VAT included, the tax is pulled out of net rather than added: 124 at 24% gives
            // 124 * 24 / 124 = 24, and the total stays 124.
            vatAmount = PriceRounding.Round(net * vat.RatePercent / (100m + vat.RatePercent));
            total = net;
        } else {
            // With VAT added on top, 100 at 24% gives 24 and a total of 124.
            vatAmount = PriceRounding.Round(net * vat.RatePercent / 100m);
            total = net + vatAmount;
        }

        return new OrderTotals(subtotal, surcharge, afterMarkup, discount, net, vat, vatAmount, total) {
            MarkupBase = markupBase,
        };
    }
}
