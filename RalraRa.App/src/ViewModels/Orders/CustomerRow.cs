/*
 * Flat customer-registry table row whose properties forward to Summary and Balance for direct
 * binding.
 */
using RalraRa.Core.Orders;
using RalraRa.Data.Services;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>Плоская строка таблицы реестра клиентов.</summary>
public sealed record CustomerRow(
    CustomerSummary Summary,
    CustomerBalanceText Balance,
    bool IsDebt)
{
    public Customer Customer => Summary.Customer;

    public int OrderCount => Summary.OrderCount;

    /// <summary>
    /// IsDebt is supplied by the creator and is not derived from Balance here.
    /// </summary>
    public string BalanceText => Balance.Short;

    public string BalanceDetail => Balance.Detail;
}
