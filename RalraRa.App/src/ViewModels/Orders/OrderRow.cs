using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.Core.Snapshots;
using RalraRa.Core.Payments;
using RalraRa.Data.Services;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>Строка таблицы итогов и заказов: сводка заказа с подготовленным текстом. Сводку
/// считает сервис; строковые суммы строит окно.</summary>
public sealed partial class OrderRow : ObservableObject
{
    public OrderRow(OrderSummary summary, string dateText, string statusText, string totalText,
        string? unpinnedText)
    {
        Summary = summary;
        DateText = dateText;
        StatusText = statusText;
        TotalText = totalText;
        UnpinnedText = unpinnedText;
    }

    public OrderSummary Summary { get; }
    public string DateText { get; }
    public string StatusText { get; }
    public string TotalText { get; }
    /// <summary>
    /// A null text means the order is pinned, and IsUnpinned is derived from it.
    /// </summary>
    public string? UnpinnedText { get; }
    public bool IsUnpinned => UnpinnedText is not null;
    /// <summary>Сумма поступивших платежей и остаток; проставляет сервис по балансу. Пустые строки
    /// по умолчанию: проценка и сводка без платежей.</summary>
    public string PaidText { get; init; } = string.Empty;
    public string RemainingText { get; init; } = string.Empty;
    /// <summary>
    /// Debt depends on status as well as amounts, so it is worked out in PaymentBalance rather than
    /// here.
    /// </summary>
    public bool IsDebt => PaymentBalance.IsDebt(Summary.Status, Summary.Total, Summary.Paid);
    /// <summary>Платежей больше, чем итого: ни долга, ни оплаты.</summary>
    public bool IsOverpaid => Summary.Balance.Remaining < 0m;

    /// <summary>Состояние снимка; проставляет список заказов, когда есть реестр сгенерированных
    /// документов и основание.</summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsSnapshotMissing), nameof(IsOutdated))]
    public partial SnapshotState? Snapshot { get; set; }

    /// <summary>
    /// Both are false while Snapshot is null, meaning no document registry or basis has been set
    /// yet.
    /// </summary>
    public bool IsSnapshotMissing => Snapshot == SnapshotState.Missing;
    public bool IsOutdated => Snapshot == SnapshotState.Outdated;
}
