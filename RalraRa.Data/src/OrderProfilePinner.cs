using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;

namespace RalraRa.Data;

/// <summary>
/// One-time pinning of profile codes in existing orders.
/// </summary>
public static class OrderProfilePinner
{
    /// <summary>
    /// Pins the profiles of orders whose only unpinned role is the glazing
    /// bead and whose single proposal for it carries no code.
    ///
    /// Runs once; the time of the run is recorded in the company settings.
    /// </summary>
    public static int RecordAbsentBeads(RalraRaDbContext db, DateTime nowUtc)
    {
        ArgumentNullException.ThrowIfNull(db);
        // Company settings are expected as the single row with Id 1. Single throws if that row is
        // missing.
        CompanySettings settings = db.CompanySettings.Single(c => c.Id == 1);
        // A recorded time means this update already ran, so a second call changes nothing and
        // returns 0.
        if (settings.AbsentBeadsRecordedAtUtc is not null)
        {
            return 0;
        }

        int count = PinItems(db, (Construction c, ConstructionCatalog catalog) =>
        {
            var unpinned = ProfilePinning.Unpinned(c);
            // This only applies when the glazing bead is the one and only unpinned role.
            if (unpinned is { Count: 1 } && unpinned[0] == ProfileRole.Bead)
            {
                var pinned = ProfilePinning.Propose(c, catalog);
                // The item is selected only when the single proposal carries no code. In that case
                // the absent bead is what gets recorded.
                if (pinned is { Count: 1 } && pinned[0] is { Code: null })
                {
                    return true;
                }
            }

            return false;
        });

        // The timestamp is set and saved together with the rewritten items, so one SaveChanges
        // stores both.
        settings.AbsentBeadsRecordedAtUtc = nowUtc;
        db.SaveChanges();
        return count;
    }

    /// <summary>
    /// Pins the profile codes of all orders. Runs once.
    /// </summary>
    public static int Run(RalraRaDbContext db, DateTime nowUtc)
    {
        ArgumentNullException.ThrowIfNull(db);
        CompanySettings settings = db.CompanySettings.Single(c => c.Id == 1);
        if (settings.ProfilesPinnedAtUtc is not null)
        {
            return 0;
        }

        int count = PinItems(db, (_, _) => true);

        settings.ProfilesPinnedAtUtc = nowUtc;
        db.SaveChanges();
        return count;
    }

    /// <summary>
    /// Pins the hardware of all orders against the company's hardware
    /// catalog. Runs once.
    /// </summary>
    public static int PinHardware(RalraRaDbContext db, DateTime nowUtc)
    {
        ArgumentNullException.ThrowIfNull(db);
        CompanySettings settings = db.CompanySettings.Single(c => c.Id == 1);
        if (settings.HardwarePinnedAtUtc is not null)
        {
            return 0;
        }

        int count = PinItems(db, (_, _) => true,
            hardware: [.. db.Hardware.AsNoTracking()],
            pin: MaterialPinning.PinHardware);

        settings.HardwarePinnedAtUtc = nowUtc;
        db.SaveChanges();
        return count;
    }

    /// <summary>
    /// Pins reinforcement codes in all orders. Like the other updates, it runs only once and is
    /// guarded by its own timestamp.
    /// </summary>
    public static int PinReinforcements(RalraRaDbContext db, DateTime nowUtc)
    {
        ArgumentNullException.ThrowIfNull(db);
        CompanySettings settings = db.CompanySettings.Single(c => c.Id == 1);
        if (settings.ReinforcementsPinnedAtUtc is not null)
        {
            return 0;
        }

        int count = PinItems(db, (_, _) => true,
            pin: MaterialPinning.PinReinforcements);

        settings.ReinforcementsPinnedAtUtc = nowUtc;
        db.SaveChanges();
        return count;
    }

    /// <summary>
    /// Rewrites the selected items' constructions from the full company catalog.
    /// </summary>
    private static int PinItems(
        RalraRaDbContext db,
        Func<Construction, ConstructionCatalog, bool> include,
        IReadOnlyCollection<Hardware>? hardware = null,
        Func<Construction, ConstructionCatalog, bool>? pin = null)
    {
        // When no pin function is given, profile pinning is the default.
        pin ??= ProfilePinning.Pin;
        // Glass and colours are empty because only profile systems and hardware are needed for
        // pinning. Hardware stays null unless it is passed in.
        ConstructionCatalog catalog = new(
            [.. db.ProfileSystems
                .AsNoTracking()
                .Include(s => s.Profiles)
                    .ThenInclude(p => p.Reinforcement)
                .Include(s => s.Rules)
                .AsSplitQuery()],
            Array.Empty<Glass>(), Array.Empty<Color>(), hardware);

        int count = 0;
        // Items are rewritten in place. Nothing is saved here: the caller's SaveChanges stores
        // them.
        foreach (OrderItem item in db.Set<OrderItem>())
        {
            Construction construction;
            try
            {
                construction = item.ReadConstruction();
            }
            catch (ConstructionFormatException)
            {
                // An item whose construction cannot be read is skipped without being counted, so
                // one bad item does not stop the update.
                continue;
            }

            // The include check runs first. An item is rewritten and counted only when pin reports
            // a change.
            if (include(construction, catalog) && pin(construction, catalog))
            {
                item.ConstructionJson = ConstructionSerializer.Serialize(construction);
                count++;
            }
        }

        return count;
    }
}
