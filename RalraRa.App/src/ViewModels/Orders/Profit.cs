using RalraRa.Core.Pricing;
using RalraRa.Core.Profit;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>
/// Строка о заказе (равенство по значению; ToString — перечень полей).
/// </summary>
/// <param name="Row">Сквозная строка доходности.</param>
/// <param name="DateText">Отображаемая дата.</param>
/// <param name="StatusText">Отображаемый статус.</param>
/// <param name="ItemsSale">Оконные — продажа.</param>
/// <param name="ItemsCost">Оконные — себестоимость.</param>
/// <param name="ExtrasSale">Допы — продажа.</param>
/// <param name="ExtrasCost">Допы — себестоимость.</param>
/// <param name="Sale">Σ продажа.</param>
/// <param name="Cost">Σ себестоимость.</param>
/// <param name="Profit">Прибыль.</param>
/// <param name="Margin">Наценка в %.</param>
/// <param name="MarkupOnCost">Наценка на себестоимость в %.</param>
public sealed record ProfitOrderItem(
    ProfitReportRow Row,
    string DateText,
    string StatusText,
    string ItemsSale,
    string ItemsCost,
    string ExtrasSale,
    string ExtrasCost,
    string Sale,
    string Cost,
    string Profit,
    string Margin,
    string MarkupOnCost)
{
    /// <summary>Номер заказа.</summary>
    public string Number => Row.Number;

    /// <summary>Заказчик.</summary>
    public string CustomerName => Row.CustomerName;

    /// <summary>Валюта заказа.</summary>
    public Currency Currency => Row.Currency;

    /// <summary>Прибыль заказа отрицательна.</summary>
    public bool IsLoss => Row.Total.IsLoss;

    /// <summary>Себестоимость заказа неизвестна.</summary>
    public bool IsCostUnknown => Row.Total.Cost is null;
}

/// <summary>
/// Строка в подведении по валюте / заказчику (равенство по значению; ToString — перечень полей).
/// </summary>
/// <param name="Label">Подпись.</param>
/// <param name="Currency">Валюта группы.</param>
/// <param name="Count">Число заказов.</param>
/// <param name="Sale">Σ продажа.</param>
/// <param name="Cost">Σ себестоимость.</param>
/// <param name="Profit">Прибыль.</param>
/// <param name="Margin">Наценка в %.</param>
/// <param name="MarkupOnCost">Наценка на себестоимость в %.</param>
/// <param name="Unknown">Число заказов без себестоимости.</param>
/// <param name="IsLoss">Прибыль отрицательна.</param>
/// <param name="Payments">Σ оплат; по умолчанию пусто.</param>
public sealed record ProfitSumItem(
    string Label,
    Currency Currency,
    int Count,
    string Sale,
    string Cost,
    string Profit,
    string Margin,
    string MarkupOnCost,
    string Unknown,
    bool IsLoss,
    string Payments = "")
{
    /// <summary>Хоть по одному заказу себестоимость неизвестна.</summary>
    public bool HasUnknown => Unknown.Length > 0;
}

/// <summary>
/// Строка отчёта «Долги и авансы» (равенство по значению; ToString — перечень полей).
/// </summary>
/// <param name="Row">Сквозная строка долга.</param>
/// <param name="StatusText">Отображаемый статус.</param>
/// <param name="Due">К оплате.</param>
/// <param name="Paid">Σ оплат.</param>
/// <param name="Remaining">Остаток.</param>
public sealed record ProfitDebtItem(ProfitDebtRow Row, string StatusText, string Due, string Paid, string Remaining)
{
    /// <summary>Номер заказа.</summary>
    public string Number => Row.Number;

    /// <summary>Заказчик.</summary>
    public string CustomerName => Row.CustomerName;

    /// <summary>Валюта заказа.</summary>
    public Currency Currency => Row.Currency;
}
