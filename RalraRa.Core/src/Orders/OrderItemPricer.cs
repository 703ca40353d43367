using System;
using System.Collections.Generic;

using RalraRa.Core.Bom;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;
using RalraRa.Core.Pricing;

namespace RalraRa.Core.Orders;

/// <summary>
/// Τιμολόγηση ενός κατασκευαστικού στοιχείου σε συγκεκριμένο νόμισμα
/// (<see cref="OrderItemPricer.Price"/>): υλικά από την κατάσταση υλικών και εργασία
/// ανά εμβαδό, και τα δύο στρογγυλευμένα.
/// </summary>
public sealed record OrderItemPrice(decimal UnitMaterial, decimal UnitLabour, bool IsComplete, BillOfMaterials Bom) {
    /// <summary>
    /// Η τιμή μονάδας: υλικά και εργασία.
    /// </summary>
    public decimal UnitPrice => UnitMaterial + UnitLabour;

    /// <summary>
    /// Οι προειδοποιήσεις της κατάστασης υλικών.
    /// </summary>
    public IReadOnlyList<ValidationError> Warnings => Bom.Warnings;
}

/// <summary>
/// Υπολογίζει το <see cref="OrderItemPrice"/> ενός κατασκευαστικού στοιχείου.
/// </summary>
public static class OrderItemPricer {
    /// <summary>
    /// Η τιμή είναι πλήρης μόνο αν η κατάσταση υλικών έχει γραμμές και όλες είναι
    /// τιμολογημένες.
    /// </summary>
    public static OrderItemPrice Price(Construction construction, ConstructionCatalog catalog,
        CurrencyConverter rates, Currency currency, LabourRates labour) {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(catalog);
        ArgumentNullException.ThrowIfNull(rates);
        ArgumentNullException.ThrowIfNull(labour);

        BillOfMaterials bom = BomCalculator.Calculate(construction, catalog, new BomPricing(rates, currency), null);
        // Material and labour are rounded separately, so the unit price is the sum of two rounded
        // amounts.
        decimal material = PriceRounding.Round(bom.Total.Amount);
        // Labour is priced from the outer area in the labour rates' own currency and is converted
        // below.
        decimal labourAmount = labour.ForArea(construction.OuterAreaM2);
        decimal labourPrice = PriceRounding.Round(
            rates.Convert(new Money(labourAmount, LabourRates.Currency), currency).Amount);
        // An empty bill of materials counts as incomplete even when it reports every line priced,
        // so a zero material price is not taken as final.
        bool completed = bom.Lines.Count > 0 && bom.IsPriceComplete;

        return new OrderItemPrice(material, labourPrice, completed, bom);
    }
}

/// <summary>
/// Κέρδος μίας γραμμής: τιμή πώλησης και, αν είναι γνωστό, κόστος.
/// </summary>
public sealed record ProfitLine(decimal Sale, decimal? Cost) {
    /// <summary>Πώληση μείον κόστος· κενό χωρίς κόστος.</summary>
    public decimal? Profit => Sale - Cost;

    /// <summary>Περιθώριο κέρδους επί της πώλησης (%), μόνο για θετική πώληση.</summary>
    public decimal? MarginPercent => Sale > 0m ? Profit / Sale * 100m : null;

    /// <summary>Προσαύξηση επί του κόστους (%), μόνο για θετικό κόστος.</summary>
    public decimal? MarkupOnCostPercent => Cost > 0m ? Profit / Cost * 100m : null;

    /// <summary>Αληθές όταν το κέρδος είναι αρνητικό.</summary>
    public bool IsLoss => Profit < 0m;
}
