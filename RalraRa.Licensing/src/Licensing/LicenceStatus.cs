using App.Serialization;

namespace RalraRa.Licensing;

/// <summary>Why writing, export and optimisation are refused; None when they are allowed.</summary>
public enum LicenceReason
{
    None = 0,

    /// <summary>No licence and no trial: view only.</summary>
    NoLicence = 1,

    /// <summary>The stored licence fails its check and no trial is running.</summary>
    Invalid = 2,

    TrialExpired = 3,

    /// <summary>The clock reads earlier than the program last ran, during the trial.</summary>
    ClockSetBack = 4,
}

/// <summary>
/// What is wrong with a licence text. The numbers follow the validator's ResultKind (Option1 to
/// Option4).
/// </summary>
public enum LicenceActivationError
{
    None = 0,

    /// <summary>The text is not a licence token or its payload cannot be read.</summary>
    NotALicence = 1,

    /// <summary>The signature does not match the payload under the program's key.</summary>
    Failure = 2,

    /// <summary>The licence names other machines.</summary>
    OtherDevice = 3,

    /// <summary>The licence is for another major version of the program.</summary>
    Revoked = 4,
}

/// <summary>
/// The licence state at one moment: a valid licence, a trial (with its end), or the reason writing
/// is refused, and any problem of the stored licence file.
/// </summary>
public sealed record LicenceStatus(LicenceReason Reason, LicensePayload? Licence, DateTimeOffset? TrialEnds, LicenceActivationError Problem)
{
    /// <summary>Writing, export and optimisation are allowed (licence or running trial).</summary>
    public bool IsValid() => Reason == LicenceReason.None;

    /// <summary>Allowed through the trial only: exports carry the watermark.</summary>
    public bool IsTrial() => IsValid() && Licence is null;
}

/// <summary>The result of applying a licence text: the licence on success, else the problem.</summary>
public sealed record ActivationOutcome(LicenceActivationError Problem, LicensePayload? Info)
{
    public bool IsSuccess => Problem == LicenceActivationError.None && Info is not null;
}
