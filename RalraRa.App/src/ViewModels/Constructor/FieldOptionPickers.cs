using System;
using System.Collections.Generic;
using System.Linq;
using RalraRa.App.Localization;
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;

namespace RalraRa.App.ViewModels.Constructor;

/// <summary>
/// One entry of a picker-bound combo box. A <c>DisplayMemberPath</c> binding is ignored once
/// <c>ItemTemplate</c> is set, so labels are bound explicitly. <see cref="ToString"/> returning the
/// label keeps the default template readable too.
/// </summary>
public sealed record FillOption(FieldFill Value, string Display, string? DisabledText)
{
    public bool IsEnabled => DisabledText == null;

    public override string ToString() => Display;
}

/// <summary>
/// Hardware picker of one <see cref="HardwareKind"/> for a construction. Archived hardware is left out
/// of the list; a saved reference that was archived later stays in the list marked <c>(archived)</c>,
/// and a saved code missing from the catalogue is kept as its own entry — without it the combo box
/// would show no value at all and saving the pane would silently drop the reference. Hardware tied to
/// a different profile system is not offered.
/// </summary>
public sealed class HardwarePicker : CodePicker
{
    public HardwarePicker(HardwareKind kind) => Kind = kind;

    public HardwareKind Kind { get; }

    /// <summary>Applies a bound code (<c>null</c> — built-in) to its construction.</summary>
    public void Apply(Construction construction, string? code)
    {
        // The explicit "none" entry is stored as a null record; dropping the entry instead would
        // read as inherited and fall back to the system default.
        if (code != null)
            (construction.HardwareCodes ??= new SortedDictionary<HardwareKind, string?>())[Kind] =
                code == None ? null : code;
        // Dropping the last entry restores null.
        else if (construction.HardwareCodes?.Remove(Kind) == true
            && construction.HardwareCodes.Count == 0)
            construction.HardwareCodes = null;
    }

    internal void Refresh(Loc loc, ConstructionCatalog? catalog, ProfileSystem? system, Construction? construction, bool enabled)
    {
        string? bound = null;
        // A stored null is the explicit "none" choice, mapped back to the NoProfile entry; a
        // missing key leaves bound null, selecting the built-in default entry.
        if (construction?.HardwareCodes?.TryGetValue(Kind, out var stored) == true)
            bound = stored ?? None;
        IReadOnlyCollection<Hardware> hardware = catalog?.Hardware ?? Array.Empty<Hardware>();
        var defaultCode = system == null ? null : DefaultHardware.Of(hardware, system.Id, Kind)?.Code;
        // The bound code passes the filter whatever its kind, archive state or system, so a saved
        // choice stays selectable; all other items must match this kind, be live and belong to
        // this system or to none.
        var items = hardware
            .Where(h => ConstructionCatalog.SameCode(h.Code, bound)
                || h.Kind == Kind && !h.IsArchived && (h.ProfileSystemId == null || h.ProfileSystemId == system?.Id))
            .OrderBy(h => h.Code, StringComparer.OrdinalIgnoreCase)
            .ToList();
        // The null entry means "inherit the system default" and names that default when one
        // exists; the NoProfile entry is the explicit "none" and is always offered here.
        var options = new List<Option<string>>
        {
            new(null, defaultCode == null
                ? loc[Keys.Loc.HardwareDefaultNone]
                : loc.Format(Keys.Loc.ConstructionDefaultNamed, defaultCode)),
            new(None, loc[Keys.Loc.ConstructionProfileNone]),
        };
        options.AddRange(items.Select(h => new Option<string>(h.Code,
            h.IsArchived ? loc.Format(Keys.Loc.ProfileArchivedOption, h.Code + " — " + h.Name)
                         : h.Code + " — " + h.Name)));
        // A bound code absent from both the catalogue and the fixed entries gets its own marked
        // entry, so the selection is not lost when the pane is saved.
        if (!string.IsNullOrEmpty(bound) && !options.Any(o => ConstructionCatalog.SameCode(o.Value, bound)))
            options.Add(new Option<string>(bound, loc.Format(Keys.Loc.MissingCodeOption, bound)));
        Refresh(loc.EnumText(Kind), enabled, options,
            options.FirstOrDefault(o => ConstructionCatalog.SameCode(o.Value, bound)));
    }
}

/// <summary>Profile picker of one construction frame (an outer or inner opening frame, a casement profile, a flip sash).</summary>
/// <param name="labelKey">Loc key of the picker label.</param>
/// <param name="get">Reads the construction's profile code; <c>null</c> reads as <c>none</c>.</param>
/// <param name="set">Stores a bound code for this frame only.</param>
/// <param name="roles">Profile roles offered — a frame never offers sash roles, nor the other way round.</param>
/// <remarks>
/// While the construction is a <see cref="ConstructionType.CurtainWall"/>, the label can follow the
/// chosen construction type.
/// </remarks>
public sealed class ProfilePicker : CodePicker
{
    private readonly Func<Construction, string?> _get;
    private readonly Action<Construction, string?> _set;
    private readonly ProfileRole[] _roles;

    public ProfilePicker(string labelKey, Func<Construction, string?> get, Action<Construction, string?> set,
        params ProfileRole[] roles)
    {
        LabelKey = labelKey;
        _get = get;
        _set = set;
        _roles = roles;
    }

    /// <summary>Loc key of the picker label.</summary>
    public string LabelKey { get; }

    /// <summary>
    /// Loc key overriding the label while the construction is a curtain wall (<see cref="ConstructionType.CurtainWall"/>),
    /// or <c>null</c> to keep <see cref="LabelKey"/>.
    /// </summary>
    public string? CurtainWallLabelKey { get; init; }

    /// <summary>Applies a bound code (<c>null</c> — none) to its construction slot.</summary>
    public void Apply(Construction construction, string? code) => _set(construction, code);

    internal void Refresh(Loc loc, ProfileSystem? system, Construction? construction, string? defaultCode, bool enabled)
    {
        // The label follows the chosen construction type — only the caption around the same picker changes.
        var key = construction is { Type: ConstructionType.CurtainWall } && CurtainWallLabelKey is { } wallKey
            ? wallKey : LabelKey;
        var none = defaultCode == null
            ? loc[Keys.Loc.ConstructionDefaultNone]
            : loc.Format(Keys.Loc.ConstructionDefaultNamed, defaultCode);
        // A null from the getter selects the built-in entry below.
        var bound = construction == null ? null : _get(construction);
        // The built-in entry first and even when the list exists: only the difference between this
        // and a concrete profile says whether the construction overrides the default at all.
        var options = new List<Option<string>> { new(null, none) };
        // The explicit "no frame" entry is offered only while it is already the bound value.
        options.AddRange(bound == None
            ? new[] { new Option<string>(None, loc[Keys.Loc.ConstructionProfileNone]) }
            : Array.Empty<Option<string>>()); // explicit "no frame"
        // An archived profile is listed only when it is the bound code; a role outside this
        // picker's roles is never listed, even if bound.
        options.AddRange((system?.Profiles ?? new List<Profile>()) // archived are administration-only
            .Where(r => _roles.Contains(r.Role) && (!r.IsArchived || ConstructionCatalog.SameCode(r.Code, bound)))
            .OrderBy(r => r.Code, StringComparer.OrdinalIgnoreCase)
            .Select(r => new Option<string>(r.Code,
                r.IsArchived ? loc.Format(Keys.Loc.ProfileArchivedOption, r.Code + " — " + r.Name)
                             : r.Code + " — " + r.Name)));
        // A bound code missing from the system's profiles matches no option, so the selection is
        // null.
        Refresh(loc[key], enabled, options,
            options.FirstOrDefault(o => ConstructionCatalog.SameCode(o.Value, bound)));
    }
}
