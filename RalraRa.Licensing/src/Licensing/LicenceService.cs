using System.Text.Json;
using App.Serialization;

namespace RalraRa.Licensing;

/// <summary>
/// The program's licence: the signed licence file and the trial record in the data folder, checked
/// against KeyMaterial, this machine and the program's major version. Without a valid licence or a
/// running trial, writing, export and optimisation are refused (view only).
/// </summary>
public sealed class LicenceService
{
    public const string LicenceFileName = "licence.lic";

    public const string TrialFileName = "trial.json";

    /// <summary>The trial runs this long from the first start of a fresh install.</summary>
    public static readonly TimeSpan TrialLength = TimeSpan.FromDays(30);

    /// <summary>A clock this much earlier than the last recorded run counts as set back.</summary>
    public static readonly TimeSpan ClockTolerance = TimeSpan.FromHours(1);

    private readonly string _licenceFile;
    private readonly string _trialFile;
    private readonly int _majorVersion;
    private readonly TimeProvider _clock;

    private LicensePayload? _licence;
    private LicenceActivationError _problem;
    private TrialRecord? _trial;

    /// <summary>Until Evaluate runs there is neither licence nor trial.</summary>
    public LicenceService(string dataDirectory, int majorVersion)
        : this(dataDirectory, majorVersion, TimeProvider.System)
    {
    }

    internal LicenceService(string dataDirectory, int majorVersion, TimeProvider clock)
    {
        _licenceFile = Path.Combine(dataDirectory, LicenceFileName);
        _trialFile = Path.Combine(dataDirectory, TrialFileName);
        _majorVersion = majorVersion;
        _clock = clock;
    }

    /// <summary>Raised after Evaluate and after a successful activation.</summary>
    public event EventHandler? Changed;

    /// <summary>The state now; a trial that ends or a clock set back shows at once.</summary>
    public LicenceStatus Current
    {
        get
        {
            if (_licence is not null)
                return new LicenceStatus(LicenceReason.None, _licence, null, LicenceActivationError.None);
            var now = _clock.GetUtcNow();
            var reason = _trial is null ? LicenceReason.NoLicence
                : now < _trial.LastSeen - ClockTolerance ? LicenceReason.ClockSetBack
                : now >= _trial.Started + TrialLength ? LicenceReason.TrialExpired
                : LicenceReason.None;
            if (reason != LicenceReason.None && _problem != LicenceActivationError.None)
                reason = LicenceReason.Invalid;
            return new LicenceStatus(reason, null, _trial?.Started + TrialLength, _problem);
        }
    }

    public LicenceReason Reason => Current.Reason;

    public bool CanWrite => Reason == LicenceReason.None;

    public bool CanExport => CanWrite;

    public bool CanOptimise => CanWrite;

    /// <summary>This machine's id, for the licence request.</summary>
    public string GetMachineId() => LicenseIdentity.Current.ToString();

    /// <summary>
    /// Reads the licence file and the trial record. Without a record the trial starts now when
    /// <paramref name="startTrial"/> is set (a fresh install), else there is none. The record's
    /// last run moves forward to now, never back.
    /// </summary>
    public LicenceStatus Evaluate(bool startTrial)
    {
        _licence = null;
        _problem = LicenceActivationError.None;
        if (File.Exists(_licenceFile))
        {
            var result = Validate(File.ReadAllText(_licenceFile));
            if (result.IsValid)
                _licence = result.Payload;
            else
                _problem = ToProblem(result.Status);
        }

        var now = _clock.GetUtcNow();
        _trial = ReadTrial();
        if (_trial is null && startTrial)
            _trial = SaveTrial(new TrialRecord(now, now));
        else if (_trial is not null && now > _trial.LastSeen)
            _trial = SaveTrial(_trial with { LastSeen = now });

        Changed?.Invoke(this, EventArgs.Empty);
        return Current;
    }

    /// <summary>
    /// Checks a pasted or loaded licence text and, when it is valid here, stores it as the licence
    /// file. A failing text changes nothing; file errors propagate.
    /// </summary>
    public ActivationOutcome ApplyFileContent(string text)
    {
        var result = Validate(text);
        if (!result.IsValid)
            return new ActivationOutcome(ToProblem(result.Status), null);

        Directory.CreateDirectory(Path.GetDirectoryName(_licenceFile)!);
        File.WriteAllText(_licenceFile, text.Trim());
        _licence = result.Payload;
        _problem = LicenceActivationError.None;
        Changed?.Invoke(this, EventArgs.Empty);
        return new ActivationOutcome(LicenceActivationError.None, result.Payload);
    }

    private LicenseResult Validate(string text) =>
        LicenseValidator.Validate(text, KeyMaterial.KeyBytes, LicenseIdentity.Current, _majorVersion);

    private static LicenceActivationError ToProblem(ResultKind status) => status switch
    {
        ResultKind.Option2 => LicenceActivationError.Failure,
        ResultKind.Option3 => LicenceActivationError.OtherDevice,
        ResultKind.Option4 => LicenceActivationError.Revoked,
        _ => LicenceActivationError.NotALicence,
    };

    /// <summary>A missing or unreadable record means no trial.</summary>
    private TrialRecord? ReadTrial()
    {
        try
        {
            return File.Exists(_trialFile) ? JsonSerializer.Deserialize<TrialRecord>(File.ReadAllText(_trialFile)) : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private TrialRecord SaveTrial(TrialRecord trial)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_trialFile)!);
        File.WriteAllText(_trialFile, JsonSerializer.Serialize(trial));
        return trial;
    }

    /// <summary>When the trial started and when the program last ran, both UTC.</summary>
    internal sealed record TrialRecord(DateTimeOffset Started, DateTimeOffset LastSeen);
}
