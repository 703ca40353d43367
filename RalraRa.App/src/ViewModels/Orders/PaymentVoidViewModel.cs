/*
 * Holds the form for cancelling a payment: it shows the given payment text and, through Validate,
 * requires a reason no longer than the payment's void-reason limit.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Payments;

using JgGelol = jg;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>
/// Cancelling a payment, with the reason for it.
/// </summary>
public sealed partial class PaymentVoidViewModel : EditorViewModel
{
    public PaymentVoidViewModel(Loc loc, string paymentText) : base(loc, false)
    {
        PaymentText = paymentText;
        Reason = string.Empty;
        // Called after Reason is set, so the empty reason counts as the starting state.
        EndInitialization();
    }

    /// <summary>What is being cancelled.</summary>
    public string PaymentText { get; }

    [ObservableProperty]
    private string reason;

    /// <summary>
    /// Both keys are the same, so the title is the same in add and edit mode.
    /// </summary>
    protected override string AddTitleKey => JgGelol.ti.gZ();
    protected override string EditTitleKey => JgGelol.ti.gZ();

    protected override void Validate(ErrorCollector errors) => errors.Required(JgGelol.ti.Cp(), Reason, OrderPayment.VoidReasonMaxLength);
}
