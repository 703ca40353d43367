/*
 * Builds the catalog options for entering an offcut by hand: system codes, profile and bead codes
 * grouped per system, reinforcement codes, and codes of colors that are not archived. Systems and
 * profiles are read once without tracking, and the local SelectRoles helper splits the profiles in
 * memory, so every system key appears in both dictionaries, possibly with an empty list.
 */
using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Catalog;
using RalraRa.Data;

namespace RalraRa.App.ViewModels.Catalog;

/// <summary>
/// Dostepne pozycje katalogu uzywane przy recznym wprowadzeniu resztki.
/// </summary>
public sealed record OffcutChoices(
    IReadOnlyList<string> Systems,
    IReadOnlyDictionary<string, IReadOnlyList<string>> ProfilesBySystem,
    IReadOnlyDictionary<string, IReadOnlyList<string>> BeadsBySystem,
    IReadOnlyList<string> Reinforcements,
    IReadOnlyList<string> Colors)
{
    /// <summary>
    /// Wczytuje oferte katalogu; profile i listwy sa grupowane wedlug systemu.
    /// </summary>
    public static async Task<OffcutChoices> LoadAsync(RalraRaDbContext db)
    {
        var systems = await db.ProfileSystems
            .AsNoTracking()
            .OrderBy(x => x.Code)
            .Select(x => new { x.Id, x.Code })
            .ToListAsync();
        // Ordering by code here also fixes the order inside each per-system list built below.
        var profiles = await db.Profiles
            .AsNoTracking()
            .OrderBy(x => x.Code)
            .Select(x => new { x.ProfileSystemId, x.Code, x.Role })
            .ToListAsync();

        // ToDictionary throws if two system codes differ only by letter case, because keys compare
        // case-insensitively.
        IReadOnlyDictionary<string, IReadOnlyList<string>> SelectRoles(Func<ProfileRole, bool> predicate) =>
            systems.ToDictionary(
                x => x.Code,
                x => (IReadOnlyList<string>)profiles
                    .Where(profile => profile.ProfileSystemId == x.Id && predicate(profile.Role))
                    .Select(profile => profile.Code)
                    .ToList(),
                StringComparer.OrdinalIgnoreCase);

        // Bead-role profiles go only to BeadsBySystem and all other roles to ProfilesBySystem; the
        // queries are awaited one after another, as one DbContext cannot run them concurrently.
        return new OffcutChoices(
            systems.Select(x => x.Code).ToList(),
            SelectRoles(role => role != ProfileRole.Bead),
            SelectRoles(role => role == ProfileRole.Bead),
            await db.Reinforcements.AsNoTracking().OrderBy(x => x.Code).Select(x => x.Code).ToListAsync(),
            await db.Colors.AsNoTracking().Where(x => !x.IsArchived).OrderBy(x => x.Code).Select(x => x.Code).ToListAsync());
    }
}
