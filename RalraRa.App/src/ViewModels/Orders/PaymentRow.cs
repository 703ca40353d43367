/*
 * Holds one order payment together with its preformatted text columns for a payment list, and
 * reads the voided, advance and refund flags and the note straight from the wrapped payment.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using RalraRa.App.Services;
using RalraRa.Data.Services;

namespace RalraRa.App.ViewModels.Orders;

public sealed record PaymentRow(
    RalraRa.Core.Payments.OrderPayment Payment, string NumberText, string DateText,
    string AmountText, string OrderAmountText, string MethodText, string StateText)
{
    /// <summary>
    /// Each flag reads the wrapped payment on every access instead of storing a copy.
    /// </summary>
    public bool IsVoided => Payment.IsVoided;
    public bool IsAdvance => Payment.IsAdvance;
    public bool IsRefund => Payment.IsRefund;
    public string? Note => Payment.Note;
}
