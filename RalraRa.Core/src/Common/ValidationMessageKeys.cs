namespace RalraRa.Core.Common;

/// <summary>
/// Resource keys of the validation messages the payment rules give, each spelled as its key.
/// </summary>
public static class ValidationMessageKeys
{
    public const string Payment_CancelledOnlyRefund = nameof(Payment_CancelledOnlyRefund);
    public const string Payment_IsVoided = nameof(Payment_IsVoided);
    public const string Payment_IsPrinted = nameof(Payment_IsPrinted);
    public const string Payment_VoidNotPrinted = nameof(Payment_VoidNotPrinted);
    public const string Payment_VoidReasonRequired = nameof(Payment_VoidReasonRequired);
    public const string Validation_TooLong = nameof(Validation_TooLong);
    public const string Validation_Range = nameof(Validation_Range);
}
