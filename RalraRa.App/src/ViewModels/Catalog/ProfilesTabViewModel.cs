/*
 * Backs the catalog's profiles tab: it loads profiles, reports what the catalog lacks, and guards
 * deleting and editing against profiles already used elsewhere. QueryAsync reloads the list and,
 * as a side effect, refills the two gap lists that Notice reads, so the notice reflects the last
 * load. Deleting a profile is blocked if glazing tables use it as a bead. If orders or rules use
 * it, it is archived instead, and otherwise it is truly deleted. Editing gathers the profile's
 * uses, runs the bead, order and reinforcement checks in that order, then saves everything in one
 * transaction.
 */
using Microsoft.EntityFrameworkCore;
using RalraRa.App.Views;
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;
using RalraRa.App.Services;
using RalraRa.Data;
using RalraRa.Data.Services;

namespace RalraRa.App.ViewModels.Catalog;

public sealed class ProfilesTabViewModel : CatalogTabViewModel<Profile>
{
    private readonly ProfileUsageService _usage;
    private readonly ReinforcementChangeService _reinforcementChanges;
    private readonly GlazingTableService _glazingTables;
    // Раздвижные системы, которым в каталоге не хватает фурнитуры или обработки
    private List<(string SystemCode, SlidingSigns Missing)> _slidingGaps;
    // Стоечно-ригельные системы без профиля нужной роли
    private List<(string SystemCode, ProfileRole Role)> _curtainWallGaps;

    /// <summary>
    /// Both gap lists start empty so Notice can be read before the first query has run.
    /// </summary>
    public ProfilesTabViewModel(CatalogServices services) : base(services)
    {
        _usage = new ProfileUsageService(services.Db);
        _reinforcementChanges = new ReinforcementChangeService(services.Db);
        _glazingTables = new GlazingTableService(services.Db);
        _slidingGaps = [];
        _curtainWallGaps = [];
    }

    public override string TitleKey => "Catalog_Tab_Profiles";

    protected override async Task<List<Profile>> QueryAsync(RalraRaDbContext db)
    {
        // Only active systems are checked for gaps. AsSplitQuery loads each included collection in
        // its own SQL query instead of one joined result.
        var systems = await db.ProfileSystems.AsNoTracking()
                              .Where(s => s.IsActive)
                              .Include(s => s.Profiles)
                              .Include(s => s.Rules)
                              .AsSplitQuery()
                              .OrderBy(s => s.Code)
                              .ToListAsync();

        // All hardware is loaded unfiltered and each system is checked against the whole set.
        var hardware = await db.Hardware.AsNoTracking().ToListAsync();
        // A null result from RailsMissing means the sliding system lacks nothing, so only non-null
        // results become gaps.
        _slidingGaps = [.. systems
            .Select(s => (s.Code, Missing: SlidingFrames.RailsMissing(s, hardware)))
            .Where(x => x.Missing != null)
            .Select(x => (x.Code, x.Missing!))];

        // Missing is a nullable role here, and .Value is reached only after the null filter.
        _curtainWallGaps = [.. systems
            .Where(CurtainWalls.IsCurtainWall)
            .Select(s => (s.Code, Missing: ProfileRequirements.MissingForCurtainWall(s)))
            .Where(x => x.Missing != null)
            .Select(x => (x.Code, x.Missing.Value))];

        // Unlike the gap check, this loads every profile, including archived ones and those of
        // inactive systems, ordered by system code and then by profile code.
        return await db.Profiles.AsNoTracking()
                       .Include(p => p.ProfileSystem)
                       .Include(p => p.Reinforcement)
                       .Include(p => p.ColorPrices)
                       .OrderBy(p => p.ProfileSystem.Code)
                       .ThenBy(p => p.Code)
                       .ToListAsync();
    }

    protected override int IdOf(Profile item) => item.Id;

    protected override string DisplayName(Profile item) => item.Code + " · " + item.Name;

    /// <summary>
    /// Matching on the localized role text lets a search by the role name the user sees find the
    /// profile.
    /// </summary>
    protected override bool Matches(Profile item, string search) =>
        Contains(item.Code, search) ||
        Contains(item.Name, search) ||
        Contains(item.ProfileSystem?.Code, search) ||
        Contains(Loc.EnumText(item.Role), search);

    /// <summary>
    /// A null profile tells EditAsync to create a new one.
    /// </summary>
    protected override Task AddItemAsync() => EditAsync(null);

    protected override Task EditItemAsync(object item) => EditAsync((Profile)item);

    public override bool SupportsArchive => true;

    protected override bool IsArchived(object item) => item is Profile p && p.IsArchived;

    public override bool SupportsDefault => true;

    /// <summary>
    /// A profile can be made default only if it is not archived, not already default, and its role
    /// has a default according to DefaultProfiles.HasDefault.
    /// </summary>
    protected override bool CanBeDefault(object item) =>
        item is Profile p && !p.IsArchived && !p.IsDefault && DefaultProfiles.HasDefault(p.Role);

    protected override async Task SetDefaultItemAsync(object item)
    {
        await _usage.SetDefaultAsync(((Profile)item).Id);
        RaiseCatalogChanged();
    }

    // Чего не хватает каталогу: профилей по умолчанию в активных системах,
    // фурнитуры раздвижных систем и профилей стоечно-ригельных
    public override string Notice
    {
        get
        {
            // Missing defaults are computed per system from the loaded Items, limited to active
            // systems. The system code is taken from the group's first profile. An empty result
            // joins to an empty string.
            var missing = Items.Where(p => p.ProfileSystem.IsActive)
                               .GroupBy(p => p.ProfileSystemId)
                               .SelectMany(g => DefaultProfiles.Missing(g)
                                                               .Select(x => Loc.Format("Catalog_DefaultMissing",
                                                                   g.First().ProfileSystem.Code,
                                                                   Loc.EnumText(x.Role), x.Used.Code)))
                               .Concat(_slidingGaps.Select(x => Loc.Format("Catalog_SlidingRailsMissing",
                                   x.SystemCode, Describe(x.Missing))))
                               .Concat(_curtainWallGaps.Select(x => Loc.Format("Catalog_CurtainWallRoleMissing",
                                   x.SystemCode, Loc.EnumText(x.Role))));
            return string.Join("\n", missing);
        }
    }

    private string Describe(SlidingSigns signs)
    {
        // Absent signs become nulls, which OfType drops. With two hardware codes and end
        // machining, both texts are joined with a comma. With neither, the result is empty.
        var parts = new[]
        {
            signs.HardwareCodes.Count > 0
                ? Loc.Format("Catalog_SlidingSignHardware", string.Join(", ", signs.HardwareCodes))
                : null,
            signs.HasEndMachining ? Loc["Catalog_SlidingSignMachining"] : null
        };
        return string.Join(", ", parts.OfType<string>());
    }

    // Кому перейдёт пометка «по умолчанию», если этот профиль уйдёт: другому
    // профилю той же роли в той же системе — или никому
    private string DefaultNote(Profile p)
    {
        // Only a live default profile has a default mark to lose, so every other case gives no
        // note.
        if (!p.IsDefault || p.IsArchived) return null;
        // Candidates are the other loaded profiles of the same system, with the profile itself
        // excluded. If DefaultProfiles.Of finds none, the mark is lost.
        var replacement = DefaultProfiles.Of(Items.Where(x => x.ProfileSystemId == p.ProfileSystemId && x.Id != p.Id), p.Role);
        var role = Loc.EnumText(p.Role);
        return replacement == null
            ? Loc.Format("Catalog_DefaultLossNone", p.ProfileSystem.Code, role)
            : Loc.Format("Catalog_DefaultLoss", p.ProfileSystem.Code, role, replacement.Code);
    }

    /// <summary>
    /// When there is no default note, OfType drops it and the question is just the base text.
    /// </summary>
    protected override string DeleteQuestion(Profile item) =>
        string.Join("\n", new[] { DefaultNote(item), base.DeleteQuestion(item) }.OfType<string>());

    protected override async Task RestoreItemAsync(object item)
    {
        await _usage.SetArchivedAsync(((Profile)item).Id, false);
        RaiseCatalogChanged();
    }

    protected override async Task DeleteItemAsync(object item)
    {
        var p = (Profile)item;

        // Профиль стоит штапиком в таблицах остекления — удалять его нельзя
        var glazing = await _glazingTables.FindBeadUsesAsync(p.Id);
        // A bead use blocks deletion outright, even for an archived profile.
        if (glazing != null && glazing.Count > 0)
        {
            Services.Dialogs.ShowInfo(Loc.Format("Catalog_GlazingUse", DisplayName(p), ProfileChangeMessages.FormatGlazingUses(Loc, glazing)));
            return;
        }

        // Orders are looked up by system code and profile code, not by id.
        var orders = await _usage.FindOrdersAsync(p.ProfileSystem.Code, p.Code);
        var inRules = await _usage.IsInRulesAsync(p.Id);
        // A profile that neither orders nor rules use is deleted for real through the base class.
        if (orders.Count == 0 && !inRules)
        {
            await base.DeleteItemAsync(item);
            return;
        }

        var notes = new List<string>();
        if (orders.Count > 0)
            notes.Add(ProfileChangeMessages.FormatOrderUses(Loc, orders));
        if (inRules)
            notes.Add(Loc["Catalog_InRules"]);
        // The leading newline sets the default note apart from the usage lines by a blank line.
        if (DefaultNote(p) is { } defaultNote)
            notes.Add("\n" + defaultNote);

        var detail = string.Join("\n", notes);

        // An archived profile that is still used can be neither deleted nor archived again, so the
        // user only gets an explanation.
        if (p.IsArchived)
        {
            Services.Dialogs.ShowInfo(Loc.Format("Catalog_ArchivedStays", DisplayName(p), detail));
            return;
        }

        if (!Services.Dialogs.Confirm(Loc.Format("Catalog_ArchiveAsk", DisplayName(p), detail)))
            return;

        // A used profile is archived instead of deleted. The selection is cleared because it may
        // no longer be shown.
        await _usage.SetArchivedAsync(p.Id, true);
        SelectedItem = null;
        RaiseCatalogChanged();
    }

    private async Task EditAsync(Profile? existing)
    {
        List<ProfileSystem> systems;
        List<Reinforcement> reinforcements;
        List<Color> colors;
        // A short-lived context is used only to read the editor's reference lists.
        await using (var db = await Services.Db.CreateDbContextAsync())
        {
            systems = await db.ProfileSystems.AsNoTracking().OrderBy(s => s.Code).ToListAsync();
            reinforcements = await db.Reinforcements.AsNoTracking().OrderBy(r => r.Code).ToListAsync();
            colors = await db.Colors.AsNoTracking().OrderBy(c => c.Code).ToListAsync();
        }

        // A profile needs a system, so with no systems the editor is not opened.
        if (systems.Count == 0)
        {
            Services.Dialogs.ShowInfo(Loc["Catalog_NeedSystemFirst"]);
            return;
        }

        // The uniqueness check ignores the profile being edited. Codes clash within one system
        // regardless of case, so "ab-1" and "AB-1" are duplicates.
        var profiles = Items.Where(p => p.Id != existing?.Id).ToList();

        // A new profile has no uses, so all three lists are empty and the checks have nothing to
        // find.
        IReadOnlyList<OrderUse> orders = existing == null ? [] : await _usage.FindOrdersAsync(existing.ProfileSystem.Code, existing.Code);
        IReadOnlyList<PinnedReinforcementUse> pinned = existing == null ? [] : await _reinforcementChanges.FindUsesAsync(existing.ProfileSystem.Code, existing.Code);
        IReadOnlyList<GlazingUse> glazing = existing == null ? [] : await _glazingTables.FindBeadUsesAsync(existing.Id);

        // change and resolved are assigned only inside ConfirmReinforcement and read by the save
        // step.
        ReinforcementChange? change = null;
        IReadOnlyList<int> resolved = Array.Empty<int>();
        var editor = new ProfileEditorViewModel(Loc, existing, systems, reinforcements, colors,
            (id, code) => profiles.Any(p => p.ProfileSystemId == id &&
                                            string.Equals(p.Code, code, StringComparison.OrdinalIgnoreCase)));

        // Both values are reset on each call, so an earlier cancelled attempt leaves no pending
        // change behind.
        bool ConfirmReinforcement(Profile current)
        {
            var proposed = new Profile();
            editor.ApplyTo(proposed);
            change = null;
            resolved = Array.Empty<int>();

            if (proposed.ReinforcementId != current.ReinforcementId)
            {
                // Только переставив усиление в каталоге — иначе цена и так верна
                change = ReinforcementChange.Create(current.ProfileSystem.Code, proposed.Code,
                    current.Reinforcement?.Code,
                    reinforcements.FirstOrDefault(r => r.Id == proposed.ReinforcementId)?.Code, pinned);
                // A null resolution means the user cancelled, which stops the save.
                var resolution = ReinforcementChangeConfirmation.Run(Loc, Services.Dialogs, [change]);
                if (resolution == null) return false;
                resolved = resolution;
            }

            return true;
        }

        // The predicate short-circuits: a new profile skips every check, and the reinforcement
        // dialog appears only after the bead and order checks pass.
        await EditWithAsync(editor, async db =>
        {
            // Renaming in orders, moving open orders, the default mark and the stulp rules commit
            // together, and an uncommitted transaction is rolled back on disposal.
            await using var transaction = await db.Database.BeginTransactionAsync();

            // The existing profile is reloaded as a tracked entity with its colour prices, so
            // ApplyTo works on a loaded collection.
            var profile = existing == null
                ? db.Profiles.Add(new Profile()).Entity
                : await db.Profiles.Include(p => p.ColorPrices).SingleAsync(p => p.Id == existing.Id);
            editor.ApplyTo(profile);

            // Переименование протягиваем по заказам
            if (existing != null && profile.Code != existing.Code)
                await ProfileUsageService.RenameProfileAsync(db, existing.ProfileSystem.Code,
                    existing.Code, profile.Code);

            if (change != null)
                await ReinforcementChangeService.MoveOpenOrdersAsync(db, [change], resolved);

            await DefaultProfileStore.SaveProfileAsync(db, profile, existing);
            await StulpRuleProposer.AddMissingAsync(db, [profile.ProfileSystemId]);
            await transaction.CommitAsync();
        }, () => existing == null ||
                 CanKeepBeads(existing, editor, glazing) &&
                 ConfirmOrders(existing, editor, orders) &&
                 ConfirmReinforcement(existing));
    }

    // Профиль стоит штапиком в таблицах остекления: роль и систему ему менять нельзя
    private bool CanKeepBeads(Profile existing, ProfileEditorViewModel editor,
        IReadOnlyList<GlazingUse> glazing)
    {
        var proposed = new Profile();
        editor.ApplyTo(proposed);

        // A bead used in glazing tables passes only if it stays a bead in its own system.
        if (glazing.Count == 0 || proposed.Role == ProfileRole.Bead && proposed.ProfileSystemId == existing.ProfileSystemId)
            return true;

        Services.Dialogs.ShowInfo(Loc.Format("Catalog_GlazingChangeBlocked", DisplayName(existing), ProfileChangeMessages.FormatGlazingUses(Loc, glazing)));
        return false;
    }

    // Профиль из заказов не переносится в другую систему; смену роли или системы у
    // профиля по умолчанию и изменения, задевающие заказы, подтверждает пользователь
    private bool ConfirmOrders(Profile existing, ProfileEditorViewModel editor,
        IReadOnlyList<OrderUse> orders)
    {
        var proposed = new Profile();
        editor.ApplyTo(proposed);

        // Orders tie the profile to its system, so a move to another system is refused rather than
        // confirmed.
        if (orders.Count > 0 && proposed.ProfileSystemId != existing.ProfileSystemId)
        {
            Services.Dialogs.ShowInfo(Loc.Format("Catalog_MoveBlocked", DisplayName(existing), ProfileChangeMessages.FormatOrderUses(Loc, orders)));
            return false;
        }

        // Confirmation is needed only when a role or system change would take away a default mark,
        // that is, when DefaultNote returns text.
        if (proposed.Role != existing.Role || proposed.ProfileSystemId != existing.ProfileSystemId)
        {
            var note = DefaultNote(existing);
            if (note != null && !Services.Dialogs.Confirm(Loc.Format("Catalog_DefaultLossAsk", note)))
                return false;
        }

        // Orders the change does not affect need no confirmation.
        var affected = orders.Where(o => o.IsAffected).ToList();
        if (affected.Count == 0)
            return true;

        // The rename line is added only when the code actually changes.
        var rename = proposed.Code == existing.Code
            ? null
            : Loc.Format("Catalog_ChangeCode", existing.Code, proposed.Code);
        return ProfileChangeMessages.ConfirmChanges(Loc, Services.Dialogs, "Catalog_ChangeAsk",
            ProfileChangeMessages.DescribeProfileChanges(Loc, existing, proposed.Role, proposed.FaceWidthMm), rename, affected);
    }
}
