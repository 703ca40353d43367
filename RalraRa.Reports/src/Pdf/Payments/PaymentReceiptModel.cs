using RalraRa.Core.Orders;
using RalraRa.Core.Payments;

namespace RalraRa.Reports.Pdf.Payments;

/// <summary>
/// Модель квитанции ОБ ОДНОМ платеже: финансовый кассовый документ. Содержит ТОЛЬКО то, что
/// относится к этому платежу и статусу заказа на этот момент — никаких расчетов и цен, которых
/// не было.
/// </summary>
public sealed record PaymentReceiptModel(
    OrderPayment Payment,
    Order Order,
    PaymentBalance BalanceAfter)
{
    /// <summary>
    /// The receipt number is built from this payment together with the order number.
    /// </summary>
    public string ReceiptNumber => Payment.ReceiptNumber(Order.Number);
}
