/*
 * Supplies the catalog tab for extra options. It loads extras sorted by code and matches searches
 * on code or name. It finds orders that use an extra through the extra's code. Code renames go
 * through MaterialUsageService on the context it is given. Edits to unit, quantity rule and markup
 * become localized lines for the change prompt.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;
using RalraRa.Data;
using RalraRa.Data.Services;
using Microsoft.EntityFrameworkCore;

namespace RalraRa.App.ViewModels.Catalog;

/// <summary>
/// Вкладка «Доп. опции»
/// </summary>
public sealed class ExtrasTabViewModel : MaterialTabViewModel<Extra>
{
    /// <summary>
    /// No material kind is passed to the base, unlike the colours tab.
    /// </summary>
    public ExtrasTabViewModel(CatalogServices services) : base(services, null) { }

    public override string TitleKey => "Catalog_Tab_Extras";

    protected override Task<List<Extra>> QueryAsync(RalraRaDbContext db)
        => db.Extras.AsNoTracking().OrderBy(e => e.Code).ToListAsync();

    protected override bool Matches(Extra item, string search)
        => Contains(item.Code, search) || Contains(item.Name, search);

    /// <summary>
    /// Orders are looked up by the extra's code, not by its Id.
    /// </summary>
    protected override Task<IReadOnlyList<OrderUse>> FindOrdersAsync(Extra item)
        => Usage.FindExtraOrdersAsync(item.Code);

    protected override Task RenameAsync(RalraRaDbContext db, string oldCode, string newCode)
        => MaterialUsageService.RenameExtraAsync(db, oldCode, newCode);

    protected override string ArchiveAskKey => "Catalog_ArchiveExtraAsk";
    protected override string ChangeAskKey => "Catalog_ChangeExtraAsk";

    /// <summary>
    /// Перечень изменений единицы, правила количества и наценки.
    /// </summary>
    protected override IEnumerable<string> Changes(Extra existing, Extra edited)
    {
        // One line is yielded per differing field. If only AppliesMarkup switched on, the result
        // is the single "Catalog_ChangeMarkupOn" text. Code and name changes yield nothing here.
        if (existing.Unit != edited.Unit)
            yield return Loc.Format("Catalog_ChangeUnit", Loc.EnumText(existing.Unit), Loc.EnumText(edited.Unit));

        if (existing.QuantityRule != edited.QuantityRule)
            yield return Loc.Format("Catalog_ChangeQuantityRule", Loc.EnumText(existing.QuantityRule), Loc.EnumText(edited.QuantityRule));

        if (existing.AppliesMarkup != edited.AppliesMarkup)
            yield return Loc[edited.AppliesMarkup ? "Catalog_ChangeMarkupOn" : "Catalog_ChangeMarkupOff"];
    }

    protected override Task OpenEditorAsync(Extra? existing)
    {
        // TakenCodes(existing) is handed to the editor, and ApplyTo is handed to EditMaterialAsync
        // to copy the edits.
        var vm = new ExtraEditorViewModel(Loc, existing, TakenCodes(existing));
        return EditMaterialAsync(vm, existing, vm.ApplyTo);
    }
}
