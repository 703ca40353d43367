/*
 * Builds a read-only preview of a catalog import plan and lets the user apply it. The constructor
 * turns the plan, profile impacts and default changes into localized strings and error rows once,
 * and nothing recomputes them later. The import command passes the plan to the injected apply
 * delegate and stores what it returns. A non-null result raises CloseRequested with true, while
 * the two caught exception types become a localized ApplyError instead. IsBusy disables the
 * command while an apply is running.
 */
using System.Collections.ObjectModel;
using RalraRa.App.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App.Localization;
using RalraRa.Core.Catalog.Import;
using RalraRa.Data.Services;

namespace RalraRa.App.ViewModels.Catalog;


public sealed partial class ImportPreviewViewModel : ObservableObject
{
    private readonly Loc _loc;
    private readonly Func<CatalogImportPlan, Task<CatalogImportResult>> _apply;

    public ImportPreviewViewModel(
        Loc loc,
        string fileName,
        CatalogImportPlan plan,
        IReadOnlyList<ProfileImpact> impacts,
        IReadOnlyList<DefaultChange> defaults,
        Func<CatalogImportPlan, Task<CatalogImportResult>> apply)
    {
        _loc = loc;
        _apply = apply;
        Plan = plan;
        FileName = fileName;
        var summary = new List<string>
        {
            loc.Format(Keys.ProductImport_SummaryProfilesAdd, plan.ProfilesToAdd),
            loc.Format(Keys.ProductImport_SummaryProfilesUpdate, plan.ProfilesToUpdate),
            loc.Format(Keys.ProductImport_SummaryPrices, plan.Prices.Count)
        };
        // The glazing line is added only when the plan has glazing rows, so the summary order is
        // adds, updates, prices, optional glazing, then rejected rows.
        summary.AddRange(plan.Glazing.Count == 0
            ? Array.Empty<string>()
            : [loc.Format(Keys.ProductImport_SummaryGlazing, plan.Glazing.Count, string.Join(", ", plan.GlazingSystems))]);
        summary.Add(loc.Format(Keys.ProductImport_SummaryRejectedRows, plan.RejectedRowCount));
        Summary = new ReadOnlyCollection<string>(summary);
        // Each impact becomes "system:code → changes · order uses"; a null profile system leaves
        // nothing before the colon.
        Impacts = impacts.Select(i => $"{i.Old.ProfileSystem?.Code}:{i.Old.Code} → "
            + string.Join(", ", ProfileChangeMessages.DescribeProfileChanges(loc, i.Old, i.NewRole, i.NewFaceWidthMm)) + " · "
            + ProfileChangeMessages.FormatOrderUses(loc, i.Orders)).ToList();
        // A null new code is shown as a dash.
        DefaultChanges = defaults.Select(d =>
            $"{d.SystemCode}:{loc.EnumText(d.Role)}:{d.OldCode} → {d.NewCode ?? "—"}").ToList();
        // Errors are sorted by sheet, then row. Sheet and column names are localized by appending
        // them to a key prefix, and an empty column gives empty text with no lookup.
        Errors = plan.Errors
            .OrderBy(e => e.Sheet)
            .ThenBy(e => e.Row)
            .Select(e => new ImportErrorRow(
                loc[Keys.ProductImport_SheetPrefix + e.Sheet.ToString()],
                e.Row,
                string.IsNullOrEmpty(e.Column) ? string.Empty : loc[Keys.ProductImport_ColumnPrefix + e.Column],
                loc.Format(e.MessageKey, e.Value)))
            .ToList();
        ImportButtonText = loc.Format(Keys.ProductImport_ApplyButtonFormat, plan.ValidRowCount);
    }

    public event EventHandler<bool>? CloseRequested;

    public CatalogImportPlan Plan { get; }
    public string FileName { get; }
    public IReadOnlyList<string> Summary { get; }
    public IReadOnlyList<ImportErrorRow> Errors { get; }
    public IReadOnlyList<string> Impacts { get; }
    public IReadOnlyList<string> DefaultChanges { get; }
    public bool HasDefaultChanges => DefaultChanges.Count > 0;
    public bool HasImpacts => Impacts.Count > 0;
    public bool HasErrors => Errors.Count > 0;
    public string ImportButtonText { get; }
    public CatalogImportResult? Result { get; private set; }

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ImportCommand))]
    public partial bool IsBusy { get; set; }

    [ObservableProperty]
    public partial string? ApplyError { get; set; } = string.Empty;

    /// <summary>
    /// With zero valid rows (e.g. every row rejected) the command stays disabled; the IsBusy
    /// attribute re-evaluates this when busy changes.
    /// </summary>
    private bool CanImport() => Plan.ValidRowCount > 0 && !IsBusy;

    [RelayCommand(CanExecute = nameof(CanImport))]
    private async Task ImportAsync()
    {
        IsBusy = true;
        ApplyError = string.Empty;
        // Only InvalidOperationException and DbUpdateException are shown as ApplyError; any other
        // exception propagates after finally clears IsBusy.
        try
        {
            Result = await _apply(Plan);
            // A null result leaves the dialog open without an error message.
            if (Result is not null)
                CloseRequested?.Invoke(this, true);
        }
        catch (Exception ex) when (ex is InvalidOperationException or Microsoft.EntityFrameworkCore.DbUpdateException)
        {
            ApplyError = _loc.Format(Keys.ProductImport_ApplyError, ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }
}
