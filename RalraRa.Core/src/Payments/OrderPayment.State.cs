namespace RalraRa.Core.Payments;

/// <summary>The receipt's state, read from its stamps.</summary>
public partial class OrderPayment
{
    /// <summary>The receipt was printed (handed over), so it can no longer be changed or deleted.</summary>
    public bool IsPrinted => PrintedAtUtc is not null;

    /// <summary>The payment was voided and no longer counts.</summary>
    public bool IsVoided => VoidedAtUtc is not null;
}
