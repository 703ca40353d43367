using System;
using RalraRa.App.Views;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;
using RalraRa.Data;
using RalraRa.Data.Services;

namespace RalraRa.App.ViewModels.Catalog;

// Основа вкладки каталога материала: добавление, правка, архивация.
public abstract class MaterialTabViewModel<T> : CatalogTabViewModel<T>
    where T : class, ICatalogMaterial, new()
{
    // Вид материала этой вкладки — под него собирается сведение по заказам.
    private readonly MaterialKind? kind;
    private readonly MaterialUsageService usage;

    protected abstract Task OpenEditorAsync(T? existing);

    protected MaterialTabViewModel(CatalogServices services, MaterialKind? kind) : base(services)
    {
        // A null kind is allowed, but then FindOrdersAsync and RenameAsync must be overridden,
        // since both read kind.Value.
        this.kind = kind;
        usage = new MaterialUsageService(services.Db);
    }

    protected MaterialUsageService Usage => usage;

    protected override int IdOf(T item) => item.Id;

    protected override string DisplayName(T item) => item.Code + " — " + item.Name;

    public override bool SupportsArchive => true;

    protected override bool IsArchived(object item) => item is T t && t.IsArchived;

    protected override Task AddItemAsync() => OpenEditorAsync(null);

    protected override Task EditItemAsync(object item) => OpenEditorAsync((T)item);

    // Заказы, в которых встречается материал.
    protected virtual Task<IReadOnlyList<OrderUse>> FindOrdersAsync(T item)
        => Usage.FindOrdersAsync(kind!.Value, item.Code);

    // Переименование кода улетает в базу.
    protected virtual Task RenameAsync(RalraRaDbContext db, string oldCode, string newCode)
        => MaterialUsageService.RenameAsync(db, kind!.Value, oldCode, newCode);

    protected virtual string ArchiveAskKey => "Catalog_ArchiveAsk";

    protected virtual Task<IReadOnlyList<string>> OtherUsesAsync(T item)
        => Task.FromResult<IReadOnlyList<string>>(Array.Empty<string>());

    // Описания изменений для диалога подтверждения правки.
    protected virtual IEnumerable<string> Changes(T existing, T edited)
        => Array.Empty<string>();

    protected virtual string? ArchiveNote(T item) => null;

    protected virtual string ChangeAskKey => "Catalog_ChangeAsk";

    // Коды, занятые другими элементами; сравнение без учёта регистра.
    protected HashSet<string> TakenCodes(T? existing)
        => Items.Where(t => t.Id != existing?.Id).Select(t => t.Code)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

    protected override Task RestoreItemAsync(object item)
    {
        return Restore(item);

        async Task Restore(object i)
        {
            var t = (T)i;
            // Restoring clears the archive flag; the change event fires only after the store
            // update completes.
            await SetArchivedAsync(t, false);
            RaiseCatalogChanged();
        }
    }

    protected virtual Task SetArchivedAsync(T item, bool archived)
        => Usage.SetArchivedAsync<T>(item.Id, archived);

    /// <summary>
    /// Materials are archived rather than deleted, so orders and prices keep what they refer to.
    /// The question names the orders and other places that use the material.
    /// </summary>
    protected override async Task DeleteItemAsync(object item)
    {
        var t = (T)item;
        var uses = new List<string>();
        var orders = await FindOrdersAsync(t);
        if (orders.Count > 0)
            uses.Add(ProfileChangeMessages.FormatOrderUses(Loc, orders));
        uses.AddRange(await OtherUsesAsync(t));

        var question = uses.Count == 0
            ? DeleteQuestion(t)
            : Loc.Format(ArchiveAskKey, DisplayName(t), string.Join("\n", uses));
        if (uses.Count > 0 && ArchiveNote(t) is { } note)
            question = note + "\n\n" + question;
        if (!Services.Dialogs.Confirm(question))
            return;

        await SetArchivedAsync(t, true);
        SelectedItem = null;
        RaiseCatalogChanged();
    }

    // Добавление и правка — одна форма. Правка материала, уже попавшего в
    // заказы, сперва показывает, что поменяется и кого затронет, и просит
    // подтверждения. Специфика вкладки — в apply (что класть в поля) и в
    // beforeSave (то, чего на форме нет).
    protected async Task EditMaterialAsync(EditorViewModel editor, T? existing,
        Action<T> apply, Func<RalraRaDbContext, T, Task>? beforeSave = null, Func<T, bool>? confirm = null)
    {
        // A new material has no orders yet, so the lookup runs only for an existing one; it runs
        // once, before the form opens.
        var orders = existing is null
            ? Array.Empty<OrderUse>()
            : await FindOrdersAsync(existing);

        await EditWithAsync(
            editor,
            async db =>
            {
                // An edit reloads the row in the save context instead of attaching the passed
                // instance, so apply writes to a tracked entity.
                var item = existing is null
                    ? db.Set<T>().Add(new T()).Entity
                    : await db.Set<T>().SingleAsync(t => t.Id == existing!.Id);

                apply.Invoke(item);
                // The rename runs after apply, because the new code is known only then, and in the
                // same context as the save.
                if (existing is not null && item.Code != existing.Code)
                    await RenameAsync(db, existing.Code, item.Code);
                // beforeSave runs last and sees the item with the form values already applied.
                if (beforeSave is not null)
                    await beforeSave.Invoke(db, item);
            },
            () => existing is null
                  || ConfirmEdit(confirm, existing, apply, orders.Where(o => o.IsAffected).ToList()));
    }

    // Сдача формы после подтверждения (кто затронут).
    private bool ConfirmEdit(Func<T, bool>? confirm, T existing, Action<T> apply,
                             List<OrderUse> orders)
    {
        // The candidate is a throwaway instance filled by the same apply delegate, so the
        // confirmation dialog can compare edits before the stored entity is touched.
        var candidate = new T();
        apply.Invoke(candidate);

        // A false from the caller's check cancels the save before any order warning is shown.
        if (confirm is not null && !confirm.Invoke(candidate)) return false;

        // With no affected orders the edit is accepted without asking; only orders flagged
        // IsAffected reach this list.
        if (orders.Count > 0)
        {
            // Code comparison is ordinal and case-sensitive here, so a case-only change counts as
            // a rename, unlike TakenCodes.
            var rename = candidate.Code == existing.Code
                ? null
                : Loc.Format("Catalog_ChangeCode", existing.Code, candidate.Code);
            return ProfileChangeMessages.ConfirmChanges(Loc, Services.Dialogs, ChangeAskKey,
                Changes(existing, candidate).ToList(), rename, orders);
        }
        return true;
    }
}
