/*
 * Base view model for one catalog tab: a filtered, searchable list with selection-driven commands
 * for add, edit, delete, copy, restore and set-default. The generic subclass owns the backing
 * collection, loads it through a fresh database context per operation, and applies search and
 * archive visibility through the view's filter. Commands that change data pass through the edit
 * gate before calling the per-tab overrides, and successful edits or deletions raise
 * CatalogChanged. Changes to the search text or archive flag only refresh the view; nothing is
 * reloaded from the database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App.ViewModels.Common;
using RalraRa.App.Localization;
using RalraRa.Data;
using System.ComponentModel;
using StringTable = jg.ti;

namespace RalraRa.App.ViewModels.Catalog;

public abstract partial class CatalogTabViewModel : ObservableObject
{
    // ── Identity ────────────────────────────────────────────

    public abstract string TitleKey { get; }

    /// <summary>
    /// Resolved through localization on every read, so bindings pick up a new language only when a
    /// change notification is raised.
    /// </summary>
    public string Title => Services.Loc[TitleKey];

    // ── Search ──────────────────────────────────────────────

    [ObservableProperty]
    private string searchText = string.Empty;

    // ── Selection ───────────────────────────────────────────

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(EditCommand), nameof(DeleteCommand),
                                nameof(CopyCommand), nameof(RestoreCommand),
                                nameof(SetDefaultCommand))]
    private object? selectedItem;

    // ── Data ────────────────────────────────────────────────

    public abstract ICollectionView View { get; }

    // ── Per-tab capability flags ──

    /// <summary>
    /// Таб поддерживает копирование записи.
    /// </summary>
    public virtual bool SupportsCopy => false;

    /// <summary>
    /// Таб поддерживает архив удалённых записей.
    /// </summary>
    public virtual bool SupportsArchive => false;

    /// <summary>
    /// Таб поддерживает признак «по умолчанию».
    /// </summary>
    public virtual bool SupportsDefault => false;

    /// <summary>
    /// Текст уведомления таба или пустая строка, если уведомления нет.
    /// </summary>
    public virtual string Notice => string.Empty;

    /// <summary>
    /// True only for a non-empty Notice; whitespace still counts as a notice.
    /// </summary>
    public bool HasNotice => Notice.Length > 0;
    
    // ── Archive visibility ──────────────────────────────────

    [ObservableProperty]
    private bool showArchive;

    // ── Construction ────────────────────────────────────────

    protected CatalogTabViewModel(CatalogServices services)
    {
        Services = services;
    }

    // ── Loading ─────────────────────────────────────────────

    public abstract Task LoadAsync();

    // ── Localization ────────────────────────────────────────

    public void OnLanguageChanged()
    {
        // Raises a change for the property named by the string table, re-announces the notice,
        // then refreshes the view so the filter and displayed text are evaluated again.
        OnPropertyChanged(StringTable.cr());
        RaiseNoticeChanged();
        View.Refresh();
    }

    protected void RaiseNoticeChanged()
    {
        // Both names come from the string table; LoadAsync also calls this so notice bindings
        // re-read after the data changes.
        OnPropertyChanged(StringTable.FB());
        OnPropertyChanged(StringTable.Fb());
    }

    protected abstract Task AddItemAsync();

    protected abstract Task EditItemAsync(object item);

    protected abstract Task DeleteItemAsync(object item);

    /// <summary>
    /// Raised after a save from the editor or a completed deletion, not after a plain reload.
    /// </summary>
    protected void RaiseCatalogChanged() => CatalogChanged?.Invoke(this, EventArgs.Empty);

    public event EventHandler? CatalogChanged;

    /// <summary>
    /// Refreshing re-runs FilterPredicate over every item; no query is made.
    /// </summary>
    partial void OnSearchTextChanged(string value) => View.Refresh();

    partial void OnShowArchiveChanged(bool value) => View.Refresh();

    // ── Services (доступ для табов работать с БД) ───────────

    protected CatalogServices Services { get; }

    protected Loc Loc => Services.Loc;
    
    // ── Commands ──

    [RelayCommand]
    private Task Add() => Services.Gate.EnsureCanEdit() ? AddItemAsync() : Task.CompletedTask;

    /// <summary>
    /// CanExecute is re-queried on every selection change through NotifyCanExecuteChangedFor on
    /// selectedItem.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasSelection))]
    private Task Edit() => SelectedItem != null ? EditItemAsync(SelectedItem) : Task.CompletedTask;

    /// <summary>
    /// The gate is consulted only when something is selected; if it returns false the command does
    /// nothing.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasSelection))]
    private Task Delete() =>
        SelectedItem != null && Services.Gate.EnsureCanEdit() ? DeleteItemAsync(SelectedItem) : Task.CompletedTask;

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private Task Copy() =>
        SelectedItem != null && Services.Gate.EnsureCanEdit() ? CopyItemAsync(SelectedItem) : Task.CompletedTask;

    /// <summary>
    /// Enabled only while the selected record is archived according to the tab's IsArchived
    /// override.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRestore))]
    private Task Restore() =>
        SelectedItem != null && Services.Gate.EnsureCanEdit() ? RestoreItemAsync(SelectedItem) : Task.CompletedTask;

    [RelayCommand(CanExecute = nameof(CanSetDefault))]
    private Task SetDefault() =>
        SelectedItem != null && Services.Gate.EnsureCanEdit() ? SetDefaultItemAsync(SelectedItem) : Task.CompletedTask;

    /// <summary>
    /// With the default CanBeDefault this is always false, so SetDefault stays disabled until a tab
    /// overrides it.
    /// </summary>
    private bool CanSetDefault() => SelectedItem is { } item && CanBeDefault(item);

    private bool CanRestore() => SelectedItem is { } item && IsArchived(item);

    private bool HasSelection() => SelectedItem != null;

    // ── Операции по типу записи, капабилитикам вкладки ──

    protected virtual bool CanBeDefault(object item) => false;

    /// <summary>
    /// Tabs without the capability inherit no-op operations.
    /// </summary>
    protected virtual Task SetDefaultItemAsync(object item) => Task.CompletedTask;

    protected virtual bool IsArchived(object item) => false;

    protected virtual Task RestoreItemAsync(object item) => Task.CompletedTask;

    protected virtual Task CopyItemAsync(object item) => Task.CompletedTask;
}

public abstract class CatalogTabViewModel<T> : CatalogTabViewModel
    where T : class
{
    /// <summary>
    /// Cleared and refilled in place on every load, so the view built over it stays valid.
    /// </summary>
    private readonly ObservableCollection<T> items = [];

    public override ICollectionView View { get; }

    protected CatalogTabViewModel(CatalogServices services)
        : base(services)
    {
        // The default view for this collection is shared by every binding to it, so they all see
        // one filter.
        View = CollectionViewSource.GetDefaultView(items);
        View.Filter = FilterPredicate;
    }

    protected IReadOnlyList<T> Items => items;

    protected abstract int IdOf(T item);

    protected abstract string DisplayName(T item);

    // ── Filtering ───────────────────────────────────────────

    protected abstract bool Matches(T item, string search);

    /// <summary>
    /// The context is disposed when LoadAsync finishes, so returned entities are detached from it
    /// afterwards.
    /// </summary>
    protected abstract Task<List<T>> QueryAsync(RalraRaDbContext db);

    // ── Loading ─────────────────────────────────────────────

    public override async Task LoadAsync()
    {
        // После перезагрузки списка возвращаемся к выбранной записи.
        var selectedId = SelectedItem is T current ? IdOf(current) : (int?)null;

        await using var db = await Services.Db.CreateDbContextAsync();

        var list = await QueryAsync(db);

        items.Clear();

        foreach (var item in list)
            items.Add(item);

        // Restores selection by id; for example, if id 7 was selected and a record with id 7 is
        // still loaded it is selected again, otherwise the selection becomes null.
        SelectedItem = selectedId is { } id
            ? items.FirstOrDefault(e => IdOf(e) == id)
            : null;

        RaiseNoticeChanged();
    }

    private bool FilterPredicate(object arg)
    {
        // Items of any other type are hidden.
        if (arg is not T item)
            return false;

        // Archived records are shown only while ShowArchive is on.
        if (!ShowArchive && IsArchived(item))
            return false;

        // A blank search shows everything; otherwise the trimmed text is matched, so "  abc " is
        // passed as "abc".
        return string.IsNullOrWhiteSpace(SearchText) ||
               Matches(item, SearchText.Trim());
    }

    // ── Editing ─────────────────────────────────────────────

    /// <summary>
    /// Сохранение редактора именно здесь, до закрытия окна.
    /// </summary>
    protected async Task EditWithAsync(
        EditorViewModel editor,
        Func<RalraRaDbContext, Task> persist,
        Func<bool>? confirm = null)
    {
        // If confirm returns false the handler reports false without touching the database; with
        // no confirm the save always runs.
        editor.SetSaveHandler(() =>
            confirm?.Invoke() == false ? Task.FromResult(false) : SaveAsync(persist));

        // CatalogChanged is raised only when the dialog reports success.
        if (Services.Dialogs.ShowEditor(editor))
            RaiseCatalogChanged();

        await Task.CompletedTask;
    }

    private async Task<bool> SaveAsync(Func<RalraRaDbContext, Task> persist)
    {
        // Each save uses its own context; persist stages the changes and SaveChangesAsync commits
        // them in one call.
        await using var db = await Services.Db.CreateDbContextAsync();

        await persist(db);

        await db.SaveChangesAsync();

        // Exceptions from persist or the save propagate to the editor's save handler instead of
        // returning false.
        return true;
    }

    // ── Deletion ────────────────────────────────────────────

    /// <summary>
    /// Deletes the record after the delete question. A row the database still refers to is not
    /// deleted; the user is told the catalog could not be saved.
    /// </summary>
    protected override async Task DeleteItemAsync(object item)
    {
        // The cast throws if the item is not a T.
        var record = (T)item;
        if (!Services.Dialogs.Confirm(DeleteQuestion(record)))
            return;

        await using var db = await Services.Db.CreateDbContextAsync();
        // If the record is no longer stored, nothing is removed, but the selection is still
        // cleared and the event raised.
        if (await db.Set<T>().FindAsync(IdOf(record)) is { } stored)
        {
            db.Set<T>().Remove(stored);
            try
            {
                await db.SaveChangesAsync();
            }
            catch (Microsoft.EntityFrameworkCore.DbUpdateException)
            {
                // On a failed save the selection is kept and CatalogChanged is not raised.
                Services.Dialogs.ShowError(Loc[Keys.CatalogSaveFailed]);
                return;
            }
        }

        SelectedItem = null;
        RaiseCatalogChanged();
    }

    /// <summary>
    /// Текст вопроса перед удалением; наследник может его переопределить.
    /// </summary>
    protected virtual string DeleteQuestion(T item) => Loc.Format(StringTable.ga(), DisplayName(item));

    /// <summary>
    /// Null text never matches; the comparison ignores case under the current culture.
    /// </summary>
    protected static bool Contains(string? text, string search) =>
        text?.Contains(search, StringComparison.CurrentCultureIgnoreCase) == true;
}
