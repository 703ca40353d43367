using RalraRa.Licensing;
using RalraRa.App.Localization;


using Strings = jg.ti;

#pragma warning restore IDE0001
#pragma warning restore IDE0002
#pragma warning restore IDE0003
#pragma warning restore IDE0005
namespace RalraRa.App.Services;

/// <summary>
/// Prevodi stanja i greške licence u poruke.
/// </summary>
public sealed class LicenceMessages
{
    /// <summary>Lokalizacija.</summary>
    private Loc _loc;

    /// <summary>Povezuje prevodilac.</summary>
    public LicenceMessages(Loc loc)
    {
        // Messages are looked up on each call, so a language change applies to the next message.
        _loc = loc;
    }

    /// <summary>Poruka o problemu pri aktivaciji.</summary>
    public string ProblemText(LicenceActivationError error) => error switch
    {
        LicenceActivationError.NotALicence => _loc[Strings.fw()],
        LicenceActivationError.OtherDevice => _loc[Strings.fX()],
        LicenceActivationError.Revoked => _loc[Strings.fx()],
        LicenceActivationError.Failure => _loc[Strings.fY()],
        _ => string.Empty,
    };
}
