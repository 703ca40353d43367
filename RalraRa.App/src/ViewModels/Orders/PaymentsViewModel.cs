using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>One receipt row on the full list.</summary>
public sealed record PaymentReportItem(PaymentReportRow Row, string DateText, string CustomerText, string MethodText,
    string AmountText, string OrderAmountText, string StateText)
{
    /// <summary>
    /// These pass through to the underlying payment row, so the list reads them without copying
    /// state into the item.
    /// </summary>
    public bool IsVoided => Row.Payment.IsVoided;
    public bool IsAdvance => Row.Payment.IsAdvance;
    public string ReceiptNumber => Row.ReceiptNumber;
    public string OrderNumber => Row.OrderNumber;
    /// <summary>
    /// May be null, since the editor stores a blank note as null.
    /// </summary>
    public string Note => Row.Payment.Note;
}

/// <summary>
/// A totals row: Received/Refunded/Net, with <see cref="IsCurrencyTotal"/> marking the total row.
/// </summary>
public sealed record PaymentTotalItem(string Label, string Received, string Refunded, string Net,
    bool IsCurrencyTotal);
