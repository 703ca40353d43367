/*
 * Runs the catalog page, which has eight catalog tabs, a workbook template export and a workbook
 * import, and shares one busy flag that disables both file commands while either runs. Import
 * reads the chosen file and validates its rows against a snapshot from the import service. It then
 * collects profile, reinforcement and default impacts and gives a preview dialog a callback that
 * confirms reinforcement changes and applies the plan. On activation, after a successful import
 * and after any tab reports a catalog change, the tabs reload and order snapshot notices are
 * compared with the previous check, so only newly resynchronized orders are announced.
 */
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App;
using RalraRa.App.Services;
using RalraRa.Core.Catalog.Import;
using RalraRa.Core.Snapshots;
using RalraRa.Data.Services;
using RalraRa.Licensing;
using RalraRa.Reports.Excel;
using RalraRa.App.Localization;

namespace RalraRa.App.ViewModels.Catalog;


/// <summary>Catalog page: catalog tabs, template export and workbook import.</summary>
public sealed partial class CatalogViewModel : PageViewModel
{
    private readonly IDialogService _dialogs;
    private readonly CatalogImportService _importService;
    private readonly ModuleLicences _licence;
    private readonly LicenceGate _gate;
    private readonly ProfileUsageService _usage;
    private readonly ReinforcementChangeService _reinforcementChanges;
    private readonly OrderSnapshotService _orderSnapshots;
    /// <summary>
    /// Order ids that were resynchronized at the last check; the whole set is replaced on each
    /// check, so an order that leaves that state and later returns is reported again.
    /// </summary>
    private HashSet<int> _seenResynchronized = new();

    public CatalogViewModel(CatalogServices services, CatalogImportService importService, ModuleLicences licence)
        : base(services.Loc)
    {
        _dialogs = services.Dialogs;
        _gate = services.Gate;
        _usage = new ProfileUsageService(services.Db);
        _reinforcementChanges = new ReinforcementChangeService(services.Db);
        _importService = importService;
        _orderSnapshots = new OrderSnapshotService(services.Db);
        _licence = licence;
        Tabs =
        [
            new SystemsTabViewModel(services),
            new ProfilesTabViewModel(services),
            new ReinforcementsTabViewModel(services),
            new GlassTabViewModel(services),
            new HardwareTabViewModel(services),
            new ColorsTabViewModel(services),
            new ExtrasTabViewModel(services),
            new OffcutsTabViewModel(services),
        ];
        // Each tab's catalog edit reloads every tab and runs a snapshot check that shows a notice.
        foreach (var tab in Tabs)
            tab.CatalogChanged += OnCatalogChanged;
        SelectedTab = Tabs[0];
    }

    public override string TitleKey => Keys.CatalogTitle;

    public override string IconGlyph => RalraRa.App.UI.Icons.Catalog;

    public IReadOnlyList<CatalogTabViewModel> Tabs { get; }

    [ObservableProperty]
    private CatalogTabViewModel? _selectedTab;

    /// <summary>
    /// Setting this re-queries CanExecute for both commands, so IsIdle disables them while either
    /// one runs.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ExportTemplateCommand))]
    [NotifyCanExecuteChangedFor(nameof(ImportCommand))]
    private bool _isBusy;

    public override async Task ActivateAsync()
    {
        await LoadTabsAsync();
        // notify false records the current resynchronized orders as the baseline without a dialog,
        // so later checks report only orders added since then.
        await ReconcileSnapshotsAsync(notify: false);
    }

    /// <summary>Reports resynchronized order snapshots that were not seen on the previous check.</summary>
    private async Task ReconcileSnapshotsAsync(bool notify)
    {
        var resynchronized = (await _orderSnapshots.FindNoticesAsync())
            .Where(n => n.State == SnapshotState.Resynchronized).ToList();
        // The comparison uses the set from the previous check before it is overwritten; for
        // example, previous {5, 7} and current {7, 9} reports only order 9 and leaves {7, 9} as
        // the new baseline.
        var reported = resynchronized.Where(NotReportedYet).ToList();
        _seenResynchronized = resynchronized.Select(n => n.OrderId).ToHashSet();
        if (notify && reported.Count > 0)
        {
            // The message receives the count and the order numbers joined by the list separator,
            // each followed by its status text.
            _dialogs.ShowInfo(Loc.Format(Keys.SnapshotReleased, reported.Count,
                string.Join(Keys.ListSeparator, reported.Select(FormatRelease))));
        }
    }

    private async Task LoadTabsAsync()
    {
        foreach (var tab in Tabs)
            await tab.LoadAsync();
    }

    protected override void OnLanguageChanged()
    {
        foreach (var tab in Tabs)
            tab.OnLanguageChanged();
    }

    /// <summary>Import: read → validate → preview → confirm → apply.</summary>
    [RelayCommand(CanExecute = nameof(IsIdle))]
    private async Task ImportAsync()
    {
        // The edit check runs before the file dialog, so a user without edit rights is never asked
        // for a file.
        if (!_gate.EnsureCanEdit())
            return;
        var path = _dialogs.PickOpenFile(Loc[Keys.FileDialogFilter]);
        if (path is null)
            return;
        IsBusy = true;
        CatalogImportPlan plan;
        IReadOnlyList<ProfileImpact> impacts;
        IReadOnlyList<ReinforcementChange> reinforcementChanges;
        IReadOnlyList<DefaultChange> defaultChanges;
        try
        {
            CatalogWorkbookRows rows;
            // File errors are reported and end the import, and that return still passes through
            // the outer finally, which clears IsBusy; OutOfMemoryException is left to propagate.
            try
            {
                await using var stream = File.OpenRead(path);
                rows = CatalogWorkbook.Read(stream);
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                _dialogs.ShowError(Loc.Format(Keys.ImportErrorFile, ex.Message));
                return;
            }

            var snapshot = await _importService.LoadSnapshotAsync();
            // Validation runs against the current catalog snapshot and also receives the row
            // errors the reader collected.
            plan = CatalogImportValidator.Validate(
                rows.Profiles, rows.Prices, snapshot, rows.Errors, rows.Glazing);
            // All three lookups work from the validated plan's profiles and finish before the
            // preview opens.
            impacts = await _usage.FindImpactsAsync(plan.Profiles);
            reinforcementChanges = await _reinforcementChanges.FindImportChangesAsync(plan.Profiles);
            defaultChanges = await _importService.FindDefaultChangesAsync(plan.Profiles);
        }
        finally
        {
            // IsBusy is cleared before the preview is shown, not after the import is applied.
            IsBusy = false;
        }

        // The apply step is passed as a callback with the reinforcement changes captured, so it
        // runs from inside the preview.
        var preview = new ImportPreviewViewModel(Loc, Path.GetFileName(path), plan, impacts, defaultChanges,
            p => ApplyImportAsync(p, reinforcementChanges));
        // A dismissed preview or a null Result ends here without reloading the tabs or showing a
        // summary.
        if (!_dialogs.ShowImportPreview(preview))
            return;
        var result = preview.Result;
        if (result is null)
            return;
        await LoadTabsAsync();
        // The glazing line is appended only when at least one glazing row was imported; with
        // GlazingRows 0 the summary holds just the profile and price counts.
        var summary = Loc.Format(Keys.ImportDone, result.ProfilesAdded, result.ProfilesUpdated, result.PricesUpdated)
            + (result.GlazingRows > 0 ? Keys.LineSeparator + Loc.Format(Keys.ImportGlazingRows, result.GlazingRows) : string.Empty);
        _dialogs.ShowInfo(summary);
        // notify true announces only the orders that became resynchronized since the previous
        // check.
        await ReconcileSnapshotsAsync(notify: true);
    }

    /// <summary>Asks about reinforcement changes, then applies the plan; null when the user cancels.</summary>
    private async Task<CatalogImportResult?> ApplyImportAsync(CatalogImportPlan plan, IReadOnlyList<ReinforcementChange> reinforcementChanges)
    {
        // A null selection means the reinforcement confirmation was cancelled, so nothing is
        // applied.
        var selection = ReinforcementChangeConfirmation.Run(Loc, _dialogs, reinforcementChanges);
        if (selection is null)
            return null;
        return await _importService.ApplyAsync(plan, reinforcementChanges, selection);
    }

    private bool IsIdle() => !IsBusy;

    [RelayCommand(CanExecute = nameof(IsIdle))]
    private async Task ExportTemplateAsync()
    {
        if (!_gate.EnsureCanExport())
            return;
        // The date is formatted with the invariant culture as two-digit day, two-digit month and
        // four-digit year joined by underscores, whatever the UI language.
        var name = Loc.Format(Keys.ExportFileName, DateTime.Now.ToString("dd_MM_yyyy", CultureInfo.InvariantCulture));
        var path = _dialogs.PickSaveFile(Loc[Keys.FileDialogFilter], name);
        if (path is null)
            return;
        IsBusy = true;
        try
        {
            var data = await _importService.LoadExportDataAsync();
            // The export data is loaded before the file is created, and File.Create truncates any
            // existing file at the chosen path.
            await using var stream = File.Create(path);
            CatalogWorkbook.WriteTemplate(stream, data, Loc.Culture);
            _dialogs.ShowInfo(Loc.Format(Keys.ExportSucceeded, path));
        }
        catch (IOException ex)
        {
            // Only IOException is reported here; any other exception propagates after finally
            // clears IsBusy.
            _dialogs.ShowError(Loc.Format(Keys.ExportFailed, ex.Message));
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Handles every tab's CatalogChanged event; it is async void because event handlers return
    /// void.
    /// </summary>
    private async void OnCatalogChanged(object? sender, EventArgs e)
    {
        await LoadTabsAsync();
        await ReconcileSnapshotsAsync(notify: true);
    }

    /// <summary>
    /// True for orders that are absent from the previous check's set.
    /// </summary>
    private bool NotReportedYet(SnapshotNotice notice) => !_seenResynchronized.Contains(notice.OrderId);

    /// <summary>
    /// Builds the order number followed by its localized status, wrapped in the open and close
    /// markers taken from the keys.
    /// </summary>
    private string FormatRelease(SnapshotNotice notice) =>
        notice.Number + Keys.ReleaseStatusOpen + Loc.EnumText(notice.Status) + Keys.ReleaseStatusClose;
}
