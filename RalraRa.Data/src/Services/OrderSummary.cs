using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Core.Pricing;

namespace RalraRa.Data.Services;

/// <summary>Кратка информация за поръчка.</summary>
public sealed record OrderSummary(
    int Id,
    string Number,
    DateOnly Date,
    int CustomerId,
    string CustomerName,
    OrderStatus Status,
    Currency Currency,
    decimal Total,
    int ItemCount,
    bool IsPriceFrozen,
    int UnpinnedCount = 0,
    decimal Paid = 0,
    int PaymentCount = 0)
{
    /// <summary>Касов баланс: дължимото според статуса и общата сума, внесеното и без корекции.</summary>
    public PaymentBalance Balance => new(PaymentBalance.DueOf(Status, Total), Paid, 0m);
}
