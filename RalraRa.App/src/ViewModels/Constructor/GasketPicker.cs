using System;
using System.Collections.Generic;
using System.Linq;
using RalraRa.App.Localization;
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;

namespace RalraRa.App.ViewModels.Constructor;

/// <summary>
/// Outer/inner glazing-plane gasket of a pane, kind <see cref="HardwareKind.Gasket"/>. Only gaskets of the
/// construction's profile system and system-agnostic ones are offered; archived gaskets are left out unless
/// already bound. A <c>null</c> reference is the built-in entry, a code uses the catalogue.
/// </summary>
public sealed class GasketPicker : CodePicker
{
    private readonly bool _inner;

    public GasketPicker(string labelKey, bool inner)
    {
        _inner = inner;
        LabelKey = labelKey;
    }

    /// <summary>Loc key of the picker label.</summary>
    public string LabelKey { get; }

    /// <summary>Reads the pane's gasket code of this slot.</summary>
    public string? Get(FieldNode pane) => _inner ? pane.InnerGasketCode : pane.OuterGasketCode;

    /// <summary>Applies a bound code (<c>null</c> — built-in) to its gasket slot.</summary>
    public void Apply(FieldNode pane, string? code)
    {
        if (_inner) pane.InnerGasketCode = code;
        else pane.OuterGasketCode = code;
    }

    internal void Refresh(Loc loc, ConstructionCatalog? catalog, ProfileSystem? system, FieldNode? pane, bool enabled)
    {
        // A null pane gives a null bound, which selects the built-in entry.
        var bound = pane == null ? null : Get(pane);
        IReadOnlyCollection<Hardware> hardware = catalog?.Hardware ?? Array.Empty<Hardware>();
        // The bound gasket is kept even when archived or tied to another system; the rest must be
        // live gaskets of this system or of none.
        var gaskets = hardware
            .Where(h => ConstructionCatalog.SameCode(h.Code, bound)
                || h.Kind == HardwareKind.Gasket && !h.IsArchived && (h.ProfileSystemId == null || h.ProfileSystemId == system?.Id))
            .OrderBy(h => h.Code, StringComparer.OrdinalIgnoreCase)
            .ToList();
        var options = new List<Option<string>> { new(null, loc[Keys.Loc.GasketDefault]) };
        options.AddRange(gaskets.Select(h => new Option<string>(h.Code,
            h.IsArchived ? loc.Format(Keys.Loc.ProfileArchivedOption, h.Code + " — " + h.Name)
                         : h.Code + " — " + h.Name)));
        // An unknown bound code is kept as a marked entry rather than dropped, so saving does not
        // clear the slot.
        if (bound != null && !options.Any(o => ConstructionCatalog.SameCode(o.Value, bound)))
            options.Add(new Option<string>(bound, loc.Format(Keys.Loc.MissingCodeOption, bound)));
        // With no offered gaskets and nothing bound, only the built-in entry exists, so the picker
        // is disabled; a bound code keeps it enabled so it can be cleared.
        Refresh(loc[LabelKey], enabled && (gaskets.Count > 0 || bound != null), options,
            options.FirstOrDefault(o => ConstructionCatalog.SameCode(o.Value, bound)));
    }
}
