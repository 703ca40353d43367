using RalraRa.Licensing;
using RalraRa.App.ViewModels.Licence;
using RalraRa.Data;


#pragma warning restore IDE0001
#pragma warning restore IDE0002
#pragma warning restore IDE0003
#pragma warning restore IDE0005
namespace RalraRa.App.Services;

/// <summary>
/// Propušta upis, izvoz i optimizaciju prema licenci; inače nudi aktivaciju.
/// </summary>
public sealed class LicenceGate : IDataWriteGate
{
    /// <summary>Licencijski status.</summary>
    private LicenceService _licence;

    /// <summary>Prevodi razloge.</summary>
    private LicenceMessages _messages;

    /// <summary>Aktivacija koja se nudi.</summary>
    private ActivationService _activation;

    /// <summary>Povezuje servise.</summary>
    public LicenceGate(LicenceService licence, LicenceMessages messages, ActivationService activation)
    {
        // The three services are shared, so checks always see the current licence state after an
        // activation.
        _licence = licence;
        _messages = messages;
        _activation = activation;
    }

    /// <inheritdoc />
    public bool CanWrite => _licence.CanWrite;

    /// <inheritdoc />
    public string BlockedMessage => _messages.ReasonMessage(_licence.Reason);

    /// <inheritdoc />
    public bool EnsureCanEdit() => _licence.CanWrite || Block();

    /// <inheritdoc />
    public bool EnsureCanExport() => _licence.CanExport || Block();

    /// <inheritdoc />
    public bool EnsureCanOptimise() => _licence.CanOptimise || Block();

    /// <summary>
    /// Offers activation, then reports whether writing is now allowed. Export and optimisation
    /// checks also use CanWrite here rather than their own flags.
    /// </summary>
    private bool Block()
    {
        // The message explains why the action was blocked, taken from the current licence reason.
        _activation.OfferActivation(BlockedMessage);

        // Read after the dialog, so a successful activation in the dialog lets the blocked action
        // continue at once.
        return _licence.CanWrite;
    }
}
