using App.Serialization;

namespace RalraRa.Licensing;

/// <summary>
/// The program modules the licence covers: those named in the licence, all of them during the
/// trial, none in view-only state.
/// </summary>
public sealed class ModuleLicences
{
    private readonly LicenceService _licence;

    public ModuleLicences(LicenceService licence)
    {
        _licence = licence;
    }

    public IReadOnlyList<string> Licensed => _licence.Current switch
    {
        { Licence: { } payload } => payload.Modules,
        var status when status.IsValid() => Modules.AllModules,
        _ => [],
    };
}
