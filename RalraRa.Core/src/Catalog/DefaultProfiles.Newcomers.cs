namespace RalraRa.Core.Catalog;

// Written for the data layer (import, restore, profile save): how profiles that are new to a slot
// take an open default.
public static partial class DefaultProfiles
{
    /// <summary>
    /// Fills each slot (system, role) that has no usable default yet with one of the
    /// <paramref name="newcomers"/> in it - the ticked one, else the lowest code. Existing ticks
    /// are never moved.
    /// </summary>
    public static void AssignNewcomers(IEnumerable<Profile> all, IEnumerable<Profile> newcomers)
    {
        ArgumentNullException.ThrowIfNull(all);
        ArgumentNullException.ThrowIfNull(newcomers);
        var profiles = all.ToList();
        foreach (var slot in newcomers.Where(p => !p.IsArchived && HasDefault(p.Role))
                     .GroupBy(p => (p.ProfileSystemId, p.Role)))
        {
            if (profiles.Any(p => !p.IsArchived && p.IsDefault && SameSlot(p, slot.First())))
                continue;
            Assign(profiles, Of(slot, slot.Key.Role)!);
        }
    }
}
