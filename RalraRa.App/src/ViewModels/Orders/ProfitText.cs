using RalraRa.App.Localization;
using RalraRa.Core.Orders;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>The cost, sale, profit and margin as text, for a panel or the totals pane.</summary>
/// <param name="Cost">The cost.</param>
/// <param name="Sale">The sale.</param>
/// <param name="Profit">The profit.</param>
/// <param name="Margin">The margin of the sale.</param>
/// <param name="MarkupOnCost">The markup over the cost.</param>
/// <param name="IsLoss">Whether the line makes a loss.</param>
public sealed record ProfitText(string Cost, string Sale, string Profit, string Margin, string MarkupOnCost, bool IsLoss)
{
    /// <summary>The cost, sale, profit and margin of one line, in the app language.</summary>
    public static ProfitText Of(Loc loc, ProfitLine line)
    {
        // Missing values become empty text instead of zero, so an unknown cost is not shown as a
        // loss-free zero.
        return new(
            Cost: amount(line.Cost),
            Sale: amount(line.Sale),
            Profit: amount(line.Profit),
            Margin: percent(line.MarginPercent),
            MarkupOnCost: loc.Format(Keys.Markup, percent(line.MarkupOnCostPercent)),
            IsLoss: line.IsLoss);

        string amount(decimal? value) => value is decimal known ? OrderFormat.Amount(loc, known) : "";

        // Percent text uses the app culture, so the decimal separator follows the chosen language.
        string percent(decimal? value) => value is decimal known ? known.ToString("", loc.Culture) + "" : "";
    }
}
