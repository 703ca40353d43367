using System;
using RalraRa.App.Views;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;
using RalraRa.Data;
using RalraRa.Data.Services;

namespace RalraRa.App.ViewModels.Catalog;

/// <summary>The hardware catalog tab.</summary>
public sealed class HardwareTabViewModel : MaterialTabViewModel<Hardware>
{
    public HardwareTabViewModel(CatalogServices services)
        : base(services, MaterialKind.Hardware) { }

    public override string TitleKey => "Catalog_Tab_Hardware";

    // Ordered by code, with the profile system loaded for the grid and the search.
    protected override Task<List<Hardware>> QueryAsync(RalraRaDbContext db) =>
        db.Hardware.AsNoTracking().Include(h => h.ProfileSystem).OrderBy(h => h.Code).ToListAsync();

    protected override bool Matches(Hardware item, string search) =>
        Contains(item.Code, search) || Contains(item.Name, search)
        || Contains(item.ProfileSystem?.Code, search);

    public override bool SupportsDefault => true;

    protected override bool CanBeDefault(object? item) =>
        item is Hardware h && !h.IsArchived && !h.IsDefault && DefaultHardware.HasDefault(h.Kind);

    protected override async Task SetDefaultItemAsync(object item)
    {
        await Usage.SetDefaultHardwareAsync(((Hardware)item).Id);
        // Other tabs depend on the default flag, so they are told to refresh.
        RaiseCatalogChanged();
    }

    protected override Task SetArchivedAsync(Hardware item, bool archived) =>
        Usage.SetHardwareArchivedAsync(item.Id, archived);

    GlazingTableService GlazingUsage() => new(Services.Db);

    /// <summary>
    /// Hardware is deleted only when no glazing fill uses it as a gasket; otherwise the uses are
    /// shown and the item stays.
    /// </summary>
    protected override async Task DeleteItemAsync(object item)
    {
        var h = (Hardware)item;
        var uses = await GlazingUsage().FindGasketUsesAsync(h.Id);
        // Any gasket use blocks deletion entirely; the dialog lists the uses and the item is left
        // untouched.
        if (uses is { Count: > 0 })
        {
            Services.Dialogs.ShowInfo(Loc.Format("Catalog_GlazingUse", DisplayName(h), ProfileChangeMessages.FormatGlazingUses(Loc, uses)));
            return;
        }

        await base.DeleteItemAsync(item);
    }

    /// <summary>
    /// One line per missing hardware default, leaving out items whose profile system is inactive.
    /// </summary>
    public override string Notice =>
        string.Join("\n", DefaultHardware.Missing(Items)
            .Where(m => m.Used.ProfileSystem?.IsActive ?? true)
            .Select(MissingDefaultLine));

    private string SystemNameOf(Hardware h) => h.ProfileSystem?.Code ?? Loc["Catalog_UniversalSystem"];

    private string MissingDefaultLine(MissingHardwareDefault missing) =>
        Loc.Format("Catalog_HardwareDefaultMissing", SystemNameOf(missing.Used), Loc.EnumText(missing.Kind), missing.Used.Code);

    /// <summary>
    /// The line saying what archiving a default hardware item will replace it with, or null when
    /// the item is not an active default.
    /// </summary>
    private string? ArchiveNoteOf(Hardware h)
    {
        // Only an active default has a role someone else takes over; archived or non-default items
        // get no note.
        if (!h.IsDefault || h.IsArchived)
            return null;

        // The item itself is excluded so it can never be named as its own replacement.
        var others = Items.Where(i => i.Id != h.Id).ToList();
        var ofSystem = others.Where(i => i.ProfileSystemId == h.ProfileSystemId).ToList();
        // A bound item looks for its replacement among all other items for its system; an unbound
        // one only among other unbound items, using 0 as the system id.
        var replacement = h.ProfileSystemId is int systemId
            ? DefaultHardware.Of(others, systemId, h.Kind)
            : DefaultHardware.Of(ofSystem, 0, h.Kind);

        var kind = Loc.EnumText(h.Kind);
        return replacement != null ? Loc.Format("Catalog_HardwareDefaultLoss", SystemNameOf(h), kind, replacement.Code)
                                   : Loc.Format("Catalog_HardwareDefaultLossNone", SystemNameOf(h), kind);
    }

    protected override string DeleteQuestion(Hardware item) =>
        string.Join("\n\n", new[] { ArchiveNoteOf(item), base.DeleteQuestion(item) }.OfType<string>());

    protected override string ArchiveNote(Hardware item) => ArchiveNoteOf(item);

    protected override string ChangeAskKey => "Catalog_ChangeHardwareAsk";

    /// <summary>
    /// The lines naming each change of kind or unit, from the old value to the new one.
    /// </summary>
    protected override IEnumerable<string> Changes(Hardware existing, Hardware edited)
    {
        if (edited.Kind != existing.Kind)
            yield return Loc.Format("Catalog_ChangeKind",
                Loc.EnumText(existing.Kind), Loc.EnumText(edited.Kind));

        if (edited.Unit != existing.Unit)
            yield return Loc.Format("Catalog_ChangeUnit",
                Loc.EnumText(existing.Unit), Loc.EnumText(edited.Unit));
    }

    /// <summary>
    /// Before the editor opens, the profile systems and the item's gasket fills are read. A gasket
    /// that is in use must stay a gasket of its unit and profile system; moving a default item to
    /// another kind or system asks first, naming what will replace it.
    /// </summary>
    protected override async Task OpenEditorAsync(Hardware? existing)
    {
        List<ProfileSystem> systems;
        await using (var db = await Services.Db.CreateDbContextAsync())
            systems = await db.ProfileSystems.AsNoTracking().OrderBy(s => s.Code).ToListAsync();

        var editor = new HardwareEditorViewModel(Loc, existing, systems, TakenCodes(existing));
        // A new item has no uses, so the gasket rule in keep never fires for it and existing is
        // never dereferenced there.
        IReadOnlyList<GlazingUse> gasketUses = existing is null ? Array.Empty<GlazingUse>()
                                                                : await GlazingUsage().FindGasketUsesAsync(existing.Id);

        await EditMaterialAsync(editor, existing,
            apply: editor.ApplyTo,
            beforeSave: (dbCtx, item) => DefaultProfileStore.SaveHardwareAsync(dbCtx, item, existing),
            confirm: edited =>
            {
                // A gasket already used by glazing fills must remain a gasket measured in meters;
                // binding it to a different profile system is refused too, while clearing the
                // binding to null is allowed.
                if (gasketUses.Count > 0
                    && (edited.Kind != HardwareKind.Gasket || edited.Unit != HardwareUnit.Metre
                        || (edited.ProfileSystemId != null && edited.ProfileSystemId != existing!.ProfileSystemId)))
                {
                    Services.Dialogs.ShowInfo(Loc.Format("Catalog_GlazingChangeBlocked", DisplayName(existing!), ProfileChangeMessages.FormatGlazingUses(Loc, gasketUses)));
                    return false;
                }

                // Only a change of kind or profile system can drop this item's default role, so
                // anything else saves without asking.
                if (edited.Kind == existing!.Kind && edited.ProfileSystemId == existing.ProfileSystemId)
                    return true;

                var note = ArchiveNoteOf(existing);
                // A null note means the item is not an active default, so there is nothing to
                // confirm; otherwise a declined prompt cancels the save.
                return note == null || Services.Dialogs.Confirm(Loc.Format("Catalog_DefaultLossAsk", note));
            });
    }
}
