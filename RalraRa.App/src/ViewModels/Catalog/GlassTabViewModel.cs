/*
 * Loads all glass rows untracked and ordered by code, and matches a search against code, name and
 * formula. It builds a notice listing every active row whose stored thickness disagrees with the
 * thickness derived from its formula. It opens the editor with the codes already taken by other
 * rows.
 */
using Microsoft.EntityFrameworkCore;
using RalraRa.App.Localization;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;
using RalraRa.Data;

namespace RalraRa.App.ViewModels.Catalog
{

    /// <summary>Стекло. Формула однозначно задаёт толщину; действующие строки, где они расходятся,
    /// перечисляются в уведомлении.</summary>
    public sealed class GlassTabViewModel : MaterialTabViewModel<Glass>
    {
        public GlassTabViewModel(CatalogServices services) : base(services, MaterialKind.Glass) { }
        public override string TitleKey => Keys.TabGlass;
        protected override Task<List<Glass>> QueryAsync(RalraRaDbContext db) =>
            db.Glass.AsNoTracking().OrderBy(c => c.Code).ToListAsync();
        protected override bool Matches(Glass item, string search) =>
            Contains(item.Code, search) || Contains(item.Name, search) || Contains(item.Formula, search);
        /// <summary>
        /// The formula thickness is unwrapped with !, so this expects ThicknessOf to return a value
        /// for every row that Contradicts flags.
        /// </summary>
        public override string Notice => string.Join(" ", Items.Where(c => !c.IsArchived && GlassFormula.Contradicts(c))
            .Select(c => Loc.Format(Keys.GlassContradicts, c.Code, c.Formula,
                DecimalParser.Format(c.ThicknessMm), DecimalParser.Format(GlassFormula.ThicknessOf(c.Formula)!.Value))));
        protected override Task OpenEditorAsync(Glass existing)
        {
            // Passing TakenCodes(existing) lets the editor's duplicate-code check see codes used
            // elsewhere.
            var editor = new GlassEditorViewModel(Loc, existing, TakenCodes(existing));
            return EditMaterialAsync(editor, existing, editor.ApplyTo);
        }
    }
}
