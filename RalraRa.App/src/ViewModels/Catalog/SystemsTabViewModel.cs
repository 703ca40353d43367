/*
 * Backs the catalog tab for profile systems: it lists systems ordered by code without change
 * tracking, filters them by code, name or manufacturer, and opens editors to add, edit or copy a
 * system. Editing first loads the system's profiles, rules, glazing rules and the gasket hardware
 * from a short-lived context, and takes a snapshot of the orders using the system. It then hands
 * EditWithAsync a save callback and a confirm callback. The save callback either adds a new system
 * or loads the tracked system with its rules, applies the editor, renames order usages on a code
 * change, merges rules by id and rebuilds the glazing rules.
 */
using Microsoft.EntityFrameworkCore;
using RalraRa.App.Views;
using RalraRa.Core.Catalog;
using RalraRa.App.Localization;
using RalraRa.Data;
using RalraRa.Data.Services;
using RalraRa.Localization;

namespace RalraRa.App.ViewModels.Catalog;

public sealed class SystemsTabViewModel(CatalogServices services)
    : CatalogTabViewModel<ProfileSystem>(services)
{
    public override string TitleKey => Keys.TabSystems;

    protected override Task<List<ProfileSystem>> QueryAsync(RalraRaDbContext db) =>
        db.ProfileSystems.AsNoTracking().OrderBy(s => s.Code).ToListAsync();

    protected override int IdOf(ProfileSystem item) => item.Id;
    /// <summary>
    /// For example, code "A70" and name "Classic" show as "A70 — Classic".
    /// </summary>
    protected override string DisplayName(ProfileSystem item) => item.Code + " — " + item.Name;

    /// <summary>
    /// An item matches when any one of the three fields contains the search text.
    /// </summary>
    protected override bool Matches(ProfileSystem item, string search) =>
        Contains(item.Code, search) || Contains(item.Name, search) || Contains(item.Manufacturer, search);

    public override bool SupportsCopy => true;

    protected override Task AddItemAsync() => EditSystemAsync(null);

    protected override async Task CopyItemAsync(object item)
    {
        var source = (ProfileSystem)item;
        // The source's own code stays in the set because a copy needs a new code; the comparer
        // treats "a70" and "A70" as the same code.
        var existingCodes = Items.Select(s => s.Code).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var editor = new SystemCopyEditorViewModel(Loc, source, existingCodes);
        // The handler copies in its own context and reports success as true; a DbUpdateException
        // shows an error and reports false.
        editor.SetSaveHandler(async () =>
        {
            await using var db = await Services.Db.CreateDbContextAsync();
            try
            {
                await ProfileSystemCopier.CopyAsync(db, source.Id, editor.Code, editor.Name);
                return true;
            }
            catch (DbUpdateException)
            {
                Services.Dialogs.ShowError(Loc[Keys.CatalogSaveFailed]);
                return false;
            }
        });
        if (Services.Dialogs.ShowEditor(editor))
        {
            RaiseCatalogChanged();
        }

        // Nothing else in this method is awaited, and this await completes at once.
        await Task.CompletedTask;
    }

    protected override Task EditItemAsync(object item) => EditSystemAsync((ProfileSystem)item);

    private async Task EditSystemAsync(ProfileSystem? existing)
    {
        // For a new system existing?.Id is null, so no Id equals it and every code is kept; when
        // editing, only the edited system's own code is left out.
        var others = Items
            .Where(s => s.Id != existing?.Id)
            .Select(s => s.Code)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var profiles = new List<Profile>();
        var rules = new List<ProfileRule>();
        var glazingRules = new List<GlazingRule>();
        var hardware = new List<Hardware>();
        // A new system gets empty lists, including no gasket hardware; only an existing system
        // loads its related rows.
        if (existing is not null)
        {
            await using var seedDb = await Services.Db.CreateDbContextAsync();
            profiles = await seedDb.Profiles.AsNoTracking()
                .Where(p => p.ProfileSystemId == existing.Id)
                .OrderBy(p => p.Code)
                .ToListAsync();
            rules = await seedDb.ProfileRules.AsNoTracking()
                .Where(r => r.ProfileSystemId == existing.Id)
                .ToListAsync();
            glazingRules = await seedDb.GlazingRules.AsNoTracking()
                .Where(r => r.ProfileSystemId == existing.Id)
                .ToListAsync();
            hardware = await seedDb.Hardware.AsNoTracking()
                .Where(x => x.Kind == HardwareKind.Gasket)
                .OrderBy(x => x.Code)
                .ToListAsync();
        }

        // Usage snapshot for the edit context and the blocking-change notifications.
        var orderUses = existing is null
            ? (IReadOnlyList<OrderUse>)[]
            : await new ProfileUsageService(Services.Db).FindSystemOrdersAsync(existing.Code);

        var editor = new SystemEditorViewModel(Loc, Services.Dialogs, existing, profiles, rules,
            others, glazingRules, hardware);
        // The confirm callback checks the kind first, and && skips the code-change dialog once the
        // kind change is refused; the code is compared after trimming.
        await EditWithAsync(
            editor,
            async db =>
            {
                // A new system gets only the editor's fields applied here; no rule or glazing rows
                // are written for it.
                if (existing is null)
                {
                    editor.ApplyTo(db.ProfileSystems.Add(new ProfileSystem()).Entity);
                    return;
                }

                // Rules and GlazingRules are included so the removals and lookups below work on
                // tracked rows; SingleAsync throws if the system no longer exists.
                var system = await db.ProfileSystems
                    .Include(s => s.Rules).Include(s => s.GlazingRules)
                    .SingleAsync(s => s.Id == existing.Id);
                editor.ApplyTo(system);

                // existing is the untracked snapshot, so it still holds the old code after
                // ApplyTo.
                if (system.Code != existing.Code)
                {
                    // Remarkings were announced by the confirmation before saving.
                    await ProfileUsageService.RenameSystemAsync(db, existing.Code, system.Code);
                }

                // Replace the rules.
                var rowIds = editor.Rules.Where(r => r.Id != 0).Select(r => r.Id).ToHashSet();
                // Stored rules with ids 1, 2 and 3 and editor rows 1, 3 and 0 delete rule 2,
                // update 1 and 3, and add one new rule.
                db.ProfileRules.RemoveRange(system.Rules.Where(r => !rowIds.Contains(r.Id)));
                foreach (var row in editor.Rules)
                {
                    var rule = row.Id == 0
                        ? db.ProfileRules.Add(new ProfileRule { ProfileSystemId = system.Id }).Entity
                        : system.Rules.Single(r => r.Id == row.Id);
                    row.ApplyTo(rule);
                }

                // Replace the glazing rules.
                db.GlazingRules.RemoveRange(system.GlazingRules);
                // All glazing rules were removed above, so every row is inserted as a new rule on
                // each save.
                foreach (var row in editor.GlazingRows)
                {
                    db.GlazingRules.Add(row.ToRule(system.Id));
                }
            },
            confirm: () =>
                ConfirmSystemKindChange(existing, editor.SelectedSystemKind!.Value, orderUses)
                && ConfirmSystemCodeChange(existing, editor.Code.Trim(),
                    orderUses.Where(o => o.IsAffected).ToList()));
    }

    /// <summary>
    /// A code change that touches orders is only saved after the user confirms it.
    /// </summary>
    private bool ConfirmSystemCodeChange(ProfileSystem? existing, string newCode,
        IReadOnlyList<OrderUse> orderUses) =>
        existing is null
        || orderUses.Count == 0
        || newCode == existing.Code
        || Services.Dialogs.Confirm(Loc.Format(Keys.CatalogSystemCodeChangeConfirm, orderUses.Count,
            Loc.Format(Keys.CatalogSystemCodeChangeDetail, existing.Code, newCode),
            ProfileChangeMessages.FormatOrderUses(Loc, orderUses)));

    /// <summary>
    /// A change of the system kind is refused while recalculated orders use the system.
    /// </summary>
    private bool ConfirmSystemKindChange(ProfileSystem? existing, SystemKind kind,
        IReadOnlyList<OrderUse> orderUses)
    {
        // Only recalculated orders block a kind change; other uses do not count here.
        var locked = orderUses.Where(o => o.IsRecalculated).ToList();
        // A new system, an unchanged kind or no recalculated orders lets the save go ahead.
        if (existing is null || existing.Kind == kind || locked.Count == 0)
        {
            return true;
        }

        // Returning false after this notice refuses the save.
        Services.Dialogs.ShowInfo(Loc.Format(Keys.CatalogSystemKindLocked, existing.Code,
            ProfileChangeMessages.FormatOrderUses(Loc, locked)));
        return false;
    }
}
