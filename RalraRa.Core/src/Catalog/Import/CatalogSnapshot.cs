namespace RalraRa.Core.Catalog.Import;

/// <summary>
/// Snapshot of known codes from the system catalog, used to validate import without depending on Host.
/// Host builds it from a <see cref="RalraRa.Core.Catalog.Models.SystemCatalog"/>.
/// </summary>
public sealed class CatalogSnapshot
{
    /// <summary>
    /// Every lookup ignores case, so catalog codes that differ only in case count as the same code.
    /// </summary>
    private static readonly StringComparer Cmp = StringComparer.OrdinalIgnoreCase;
    private readonly HashSet<string> _systems;
    private readonly Dictionary<string, LinearItemInfo> _profiles;
    private readonly Dictionary<string, LinearItemInfo> _reinforcements;
    private readonly HashSet<string> _glass;
    private readonly HashSet<string> _hardware;
    private readonly Dictionary<string, ProfileRole> _roles;
    private readonly Dictionary<string, HardwareInfo> _hardwareInfo;
    private readonly HashSet<string> _curtainWalls;

    public CatalogSnapshot(
        IEnumerable<string> systemCodes,
        IEnumerable<(string SystemCode, string Code, LinearItemInfo Info)> profiles,
        IEnumerable<(string Code, LinearItemInfo Info)> reinforcements,
        IEnumerable<string> glassCodes,
        IEnumerable<string> hardwareCodes,
        // Fixed profile roles keyed by (system code, profile code) — as defined in the catalog.
        IEnumerable<(string SystemCode, string Code, ProfileRole Role)>? profileRoles = null,
        IEnumerable<(string Code, HardwareInfo Info)>? hardwareInfo = null,
        IEnumerable<string>? curtainWallSystems = null)
    {
        // ToDictionary throws on a duplicate (system, code) pair, and keys compare ignoring case,
        // so "ab" and "AB" in one system collide.
        _roles = (profileRoles ?? [])
            .ToDictionary(p => ProfileKey(p.SystemCode, p.Code), p => p.Role, Cmp);
        _hardwareInfo = (hardwareInfo ?? [])
            .ToDictionary(h => h.Code, h => h.Info, Cmp);
        // Curtain wall systems (SystemCatalog.IsCurtainWall==true), collected once so as not to read
        // the catalog flag for each line.
        _curtainWalls = new HashSet<string>(curtainWallSystems ?? [], Cmp);
        // Unlike profile keys, these sets store codes untrimmed, so " A1" and "A1" are different
        // entries; callers pass already trimmed codes.
        _systems = new HashSet<string>(systemCodes, Cmp);
        // Profiles are keyed per system, so the same profile code may appear in several systems
        // without clashing; a repeat within one system throws.
        _profiles = profiles.ToDictionary(p => ProfileKey(p.SystemCode, p.Code), p => p.Info, Cmp);
        // Reinforcements are keyed by code alone, with no system, so each code must be unique
        // across the whole catalog.
        _reinforcements = reinforcements.ToDictionary(r => r.Code, r => r.Info, Cmp);
        _glass = new HashSet<string>(glassCodes, Cmp);
        _hardware = new HashSet<string>(hardwareCodes, Cmp);
    }

    /// <summary>
    /// Lookups here do not trim, whereas FindHardware and IsCurtainWall do, so surrounding spaces
    /// in the code cause a miss.
    /// </summary>
    public bool HasSystem(string code) => _systems.Contains(code);
    public bool HasReinforcement(string code) => _reinforcements.ContainsKey(code);

    public bool HasProfile(string systemCode, string code) =>
        _profiles.ContainsKey(ProfileKey(systemCode, code));

    public LinearItemInfo? FindProfile(string systemCode, string code) =>
        _profiles.GetValueOrDefault(ProfileKey(systemCode, code));
    public LinearItemInfo? FindReinforcement(string code) => _reinforcements.GetValueOrDefault(code);
    public bool HasGlass(string code) => _glass.Contains(code);
    public bool HasHardware(string code) => _hardware.Contains(code);

    // Fixed profile role in a system (null — the profile is not in the system or catalog).
    public ProfileRole? RoleOf(string systemCode, string code) =>
        _roles.TryGetValue(ProfileKey(systemCode, code), out var r) ? r : null;

    // Hardware cutting parameters (null — the code is not in system hardware).
    public HardwareInfo? FindHardware(string code) => _hardwareInfo.GetValueOrDefault(code.Trim());

    // System is a curtain wall frame: in it the sash is dummy and exempt from sash logic
    // (wrong type/missing casement role).
    public bool IsCurtainWall(string systemCode) =>
        _curtainWalls.Contains(systemCode.Trim());

    /// <summary>
    /// Both parts are trimmed, so "S1 " with " P1" gives the same key as "S1" with "P1"; a null
    /// part throws.
    /// </summary>
    internal static string ProfileKey(string systemCode, string code) =>
        $"{systemCode.Trim()}{KeySep}{code.Trim()}";

    // ASCII unit separator: not included in codes, so the key is unambiguous.
    private const string KeySep = "\u001F";

    /// <summary>
    /// Built with no codes at all, so every Has check returns false and every Find returns null.
    /// </summary>
    public static CatalogSnapshot Empty { get; } = new([], [], [], [], []);
}
