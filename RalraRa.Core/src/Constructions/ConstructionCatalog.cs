using RalraRa.Core.Catalog;

namespace RalraRa.Core.Constructions;

/// <summary>Everything a construction's codes may refer to. Rebuilt when the catalog changes.</summary>
public sealed class ConstructionCatalog
{
    public ConstructionCatalog(
        IReadOnlyCollection<ProfileSystem> systems,
        IReadOnlyCollection<Glass> glasses,
        IReadOnlyCollection<Color> colors,
        IReadOnlyCollection<Hardware>? hardware = null,
        IReadOnlyCollection<Reinforcement>? reinforcements = null)
    {
        Systems = systems;
        Glasses = glasses;
        Colors = colors;
        Hardware = hardware ?? [];
        // Null and an empty list differ here: only a null hardware list leaves HasHardware false,
        // so an empty table still counts as given.
        HasHardware = hardware is not null;
        // Without a reinforcement list, each system's profiles are scanned and duplicates dropped
        // by exact code, so two codes differing only in case or blanks both stay, and the first
        // match wins in lookups.
        Reinforcements = reinforcements
                         ?? systems.SelectMany(s => s.Profiles)
                                   .Select(p => p.Reinforcement)
                                   .OfType<Reinforcement>()
                                   .DistinctBy(r => r.Code)
                                   .ToList();
    }

    /// <summary>Systems and the codes they offer. What a construction's own codes are checked against.</summary>
    public IReadOnlyCollection<ProfileSystem> Systems { get; }

    public IReadOnlyCollection<Glass> Glasses { get; }
    public IReadOnlyCollection<Color> Colors { get; }

    /// <summary>Hardware articles from the hardware table.</summary>
    public IReadOnlyCollection<Hardware> Hardware { get; }

    /// <summary>True when a hardware list was given.</summary>
    public bool HasHardware { get; }

    /// <summary>
    /// Returns the first match under SameCode, or null; a null code never matches.
    /// </summary>
    public Hardware? FindHardware(string code)
        => Hardware.FirstOrDefault(h => SameCode(h.Code, code));

    /// <summary>Profile reinforcements, by default from the systems' own profile lists.</summary>
    public IReadOnlyCollection<Reinforcement> Reinforcements { get; }

    public Reinforcement? FindReinforcement(string code)
        => Reinforcements.FirstOrDefault(r => SameCode(r.Code, code));


    public ProfileSystem? FindSystem(string code)
        => Systems.FirstOrDefault(s => SameCode(s.Code, code));

    public Glass? FindGlass(string code)
        => Glasses.FirstOrDefault(g => SameCode(g.Code, code));

    public Color? FindColor(string code)
        => Colors.FirstOrDefault(c => SameCode(c.Code, code));

    /// <summary>Codes are compared ignoring case and surrounding blanks.</summary>
    public static bool SameCode(string? a, string? b)
        => a is not null && b is not null
           && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
}
