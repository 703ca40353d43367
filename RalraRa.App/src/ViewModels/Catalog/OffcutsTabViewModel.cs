/*
 * Supplies the catalog tab for stored offcuts: it loads and sorts them, builds each display line,
 * filters by text, and sends add and edit through one editor path. EditAsync loads the editor's
 * choices in a short-lived context, then passes the editor to EditWithAsync with a callback that
 * either adds a new offcut or fetches the existing one by Id before applying the edits.
 */
using RalraRa.Core.Cutting;
using RalraRa.Core.Common;
using RalraRa.Data;
using Microsoft.EntityFrameworkCore;

namespace RalraRa.App.ViewModels.Catalog;

/// <summary>Catalog > Offcuts — the persisted recycled-profile stock, same sidebar page as the other
/// catalog tabs. Add/Edit opens the dedicated offcut editor.</summary>
public sealed class OffcutsTabViewModel : CatalogTabViewModel<Offcut>
{
    public OffcutsTabViewModel(CatalogServices services) : base(services) { }

    public override string TitleKey => "Catalog_Tab_Offcuts";

    /// <summary>All offcuts, ordered by their cut group key and longest-first within a group.</summary>
    protected override async Task<List<Offcut>> QueryAsync(RalraRaDbContext db)
        => (await db.Offcuts.AsNoTracking().ToListAsync())
            .OrderBy(o => o.Key, Comparer<CutGroupKey>.Create(CutGroupKey.Compare))
            .ThenByDescending(o => o.LengthMm)
            .ThenBy(o => o.Id)
            .ToList();

    protected override int IdOf(Offcut item) => item.Id;

    /// <summary>
    /// Every " @" in the joined text becomes " · ", matching the other separators; ordinal
    /// comparison keeps this culture-independent.
    /// </summary>
    protected override string DisplayName(Offcut item)
        => $"{item.Code} · {item.ColorCode} · {DecimalParser.Format(item.LengthMm)}"
            .Replace(" @", " · ", StringComparison.Ordinal);

    protected override bool Matches(Offcut item, string search)
        => Contains(item.Code, search) || Contains(item.ColorCode, search) || Contains(item.SystemCode, search)
            || Contains(item.SourceOrderNumber, search) || Contains(item.Note, search);

    protected override Task AddItemAsync() => EditAsync(null);
    protected override Task EditItemAsync(object item) => EditAsync((Offcut)item);

    private async Task EditAsync(Offcut? existing)
    {
        OffcutChoices choices;
        // The context is disposed before the editor opens, so the choices are loaded data only.
        await using (var db = await Services.Db.CreateDbContextAsync())
            choices = await OffcutChoices.LoadAsync(db);

        var editor = new OffcutEditorViewModel(Loc, existing, choices);
        await EditWithAsync(editor, async ctx =>
        {
            // Only a new offcut gets a creation time, in UTC; an existing one is re-read in the
            // callback's context so edits are tracked, and SingleAsync throws if that Id is gone.
            var entry = existing is null ? ctx.Offcuts.Add(new Offcut { CreatedAtUtc = DateTime.UtcNow }).Entity
                                         : await ctx.Offcuts.SingleAsync(o => o.Id == existing.Id);
            editor.ApplyTo(entry);
        });
    }
}
