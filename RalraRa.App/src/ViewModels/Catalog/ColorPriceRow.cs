/*
 * Pairs a color with its Money price and renders the price as formatted amount, then Tr.ti.DL()
 * text, then currency.
 */
using RalraRa.Core.Common;
using RalraRa.Core.Pricing;

using Tr = jg;
namespace RalraRa.App.ViewModels.Catalog;

public sealed record ColorPriceRow(int ColorId, string ColorText, Money Price)
{
    public string PriceText => DecimalParser.Format(Price.Amount) + Tr.ti.DL() + Price.Currency;
}
