namespace RalraRa.Core.Catalog;

/// <summary>The default rule for hardware, in one place: of the usable (not archived) lines of a
/// kind, those of the profile system come first, then the lines carrying no system at all; within
/// a scope the ticked line wins, else the lowest catalog code.</summary>
public static class DefaultHardware
{
    /// <summary>The kinds that carry a default line.</summary>
    public static IReadOnlyList<HardwareKind> Kinds { get; } = Enum.GetValues<HardwareKind>()
        .Where(HasDefault).ToArray();
    /// <summary>
    /// Other and Gasket never carry a default; every other kind does.
    /// </summary>
    public static bool HasDefault(HardwareKind kind) => kind is not HardwareKind.Other and not HardwareKind.Gasket;

    /// <summary>The usable line for <paramref name="systemId"/> and <paramref name="kind"/>:
    /// the system's lines first, else the lines carrying no system, else <c>null</c>.</summary>
    public static Hardware? Of(IEnumerable<Hardware> all, int systemId,
        HardwareKind kind)
    {
        // The system's own lines win outright; system-free lines are used only when the system has
        // none usable.
        ArgumentNullException.ThrowIfNull(all);
        var usable = all.Where(h => h.Kind == kind && !h.IsArchived).ToList();
        return Pick(usable.Where(h => h.ProfileSystemId == systemId))
               ?? Pick(usable.Where(h => h.ProfileSystemId is null));
    }

    /// <summary>The slots that have usable lines but no ticked default.</summary>
    public static IReadOnlyList<MissingHardwareDefault> Missing(IEnumerable<Hardware> all)
    {
        ArgumentNullException.ThrowIfNull(all);
        // Archived lines are left out before grouping, so a slot of only archived lines is never
        // reported.
        return all.Where(h => !h.IsArchived && HasDefault(h.Kind))
            .GroupBy(h => new { h.ProfileSystemId, h.Kind })
            .Select(g => new MissingHardwareDefault(g.Key.ProfileSystemId, g.Key.Kind, Pick(g)))
            .Where(m => !m.Used.IsDefault)
            .ToList();
    }

    /// <summary>Ticks <paramref name="item"/> as the default of its slot and clears any other tick
    /// there. Archived items and kinds without a default cannot be a default.</summary>
    public static void Assign(IEnumerable<Hardware> all, Hardware item)
    {
        ArgumentNullException.ThrowIfNull(all);
        ArgumentNullException.ThrowIfNull(item);
        // Checked first so a refused item leaves the other ticks untouched.
        if (item.IsArchived || !HasDefault(item.Kind))
            throw new InvalidOperationException($"Hardware '{item.Code}' cannot be a default.");
        // Clears ticks on archived lines of the slot too, leaving at most one tick in it.
        foreach (var other in all.Where(h => !ReferenceEquals(h, item) && SameSlot(h, item) && h.IsDefault))
            other.IsDefault = false;
        item.IsDefault = true;
    }

    /// <summary>Ticks <paramref name="item"/> only when no other usable line shares its slot.</summary>
    public static void AssignNewcomer(IReadOnlyCollection<Hardware> all, Hardware item)
    {
        ArgumentNullException.ThrowIfNull(all);
        ArgumentNullException.ThrowIfNull(item);
        // A new line becomes the default only if it is the first usable one in its slot; existing
        // ticks are never moved.
        if (!item.IsArchived && HasDefault(item.Kind)
            && !all.Any(h => !ReferenceEquals(h, item) && !h.IsArchived && SameSlot(h, item)))
            Assign(all, item);
    }

    /// <summary>
    /// Null system ids match each other, so system-free lines form a single slot per kind.
    /// </summary>
    private static bool SameSlot(Hardware a, Hardware b) => a.ProfileSystemId == b.ProfileSystemId && a.Kind == b.Kind;

    /// <summary>
    /// The ticked line first, then the lowest code ignoring case; an empty input gives null.
    /// </summary>
    private static Hardware? Pick(IEnumerable<Hardware> usable)
        => usable.OrderByDescending(h => h.IsDefault).ThenBy(h => h.Code, StringComparer.OrdinalIgnoreCase).FirstOrDefault();
}
