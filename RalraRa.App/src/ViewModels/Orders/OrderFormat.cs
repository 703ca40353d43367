using System.Globalization;
using RalraRa.App.Localization;
using RalraRa.Core.Pricing;

using JgGelol = jg;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>Money and size rendering for the order screens.</summary>
public static class OrderFormat
{
    /// <summary>Format of quantities: up to three decimals, as quantities are rounded.</summary>
    public const string QuantityDigits = "0.###";

    /// <summary>An amount with its currency.</summary>
    public static string Money(Loc loc, decimal amount, Currency currency)
        => amount.ToString(JgGelol.ti.Ea(), loc.Culture) + JgGelol.ti.DL() + currency;

    /// <summary>An amount without its currency, for a row that shows it once for the whole table.</summary>
    public static string Amount(Loc loc, decimal amount) => amount.ToString(JgGelol.ti.Ea(), loc.Culture);

    /// <summary>A size for an order line, in millimetres.</summary>
    public static string Size(decimal widthMm, decimal heightMm)
        => widthMm.ToString(JgGelol.ti.EB(), CultureInfo.InvariantCulture) + JgGelol.ti.Eb()
            + heightMm.ToString(JgGelol.ti.EB(), CultureInfo.InvariantCulture);
}
