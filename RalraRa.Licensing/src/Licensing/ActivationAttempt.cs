namespace RalraRa.Licensing;

/// <summary>
/// The licence check at start-up. The trial starts only on a fresh install (no database before
/// this start), so deleting the trial record does not restart it.
/// </summary>
public sealed class ActivationAttempt
{
    private readonly LicenceService _licence;
    private readonly bool _databaseExisted;

    public ActivationAttempt(LicenceService licence, bool databaseExisted)
    {
        _licence = licence;
        _databaseExisted = databaseExisted;
    }

    public LicenceStatus Evaluate() => _licence.Evaluate(startTrial: !_databaseExisted);
}
