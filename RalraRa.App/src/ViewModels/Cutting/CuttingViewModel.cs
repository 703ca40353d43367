/*
 * Lets the user tick orders and stock lengths, runs the cutting-stock planner through the injected
 * services, and turns the resulting plan into group rows, piece rows, warnings and a summary line.
 * The plan can then be exported to Excel or PDF, or confirmed. Every command body runs inside
 * RunBusyAsync, which sets IsBusy and so disables the commands while it runs. Result is assigned
 * only in RenderResult, which also rebuilds Groups and restores the selected group. Selecting a
 * group fills Pieces and raises DrawingInvalidated so the host repaints.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.Core.Common;
using RalraRa.Core.Cutting;
using RalraRa.Core.Orders;
using RalraRa.Data.Services;
using RalraRa.Reports.Cutting;
using RalraRa.Reports.Pdf.Cutting;

namespace RalraRa.App.ViewModels.Cutting;


/// <summary>
/// State, warnings, and exports of the cutting-stock plan. The host observes
/// <see cref="DrawingInvalidated"/> because one plan renders per material
/// group and the drawing repaints when the selected group or piece changes.
/// </summary>
public sealed partial class CuttingViewModel : PageViewModel
{
    /// <summary>
    /// Holds every dependency this page uses: data access, dialogs, the permission gate, snapshots,
    /// licence and PDF export.
    /// </summary>
    private readonly CuttingServices _services;

    public CuttingViewModel(CuttingServices services) : base(services.Loc)
    {
        _services = services;
    }

    /// <summary>The drawing or its selection changed; the host re-renders.</summary>
    public event EventHandler? DrawingInvalidated;

    public override string TitleKey => Keys.CuttingMenu;
    public override string IconGlyph => Keys.CuttingIcon;

    /// <summary>Orders available for planning; the ticked ones are planned.</summary>
    public ObservableCollection<CuttingOrderOption> Orders { get; } = new();
    /// <summary>Available stock lengths; the ticked ones are used.</summary>
    public ObservableCollection<StockLengthOption> Lengths { get; } = new();
    /// <summary>One entry per material; the drawing shows the selected one.</summary>
    public ObservableCollection<CuttingGroupRow> Groups { get; } = new();
    /// <summary>Every piece across all bars of the shown group.</summary>
    public ObservableCollection<CuttingPieceRow> Pieces { get; } = new();
    /// <summary>Conditions that did not stop the plan.</summary>
    public ObservableCollection<string> Warnings { get; } = new();

    /// <summary>
    /// Built once from the shared Localization.Loc.Instance, not from this page's Loc.
    /// </summary>
    public IReadOnlyList<LanguageOption> DocumentLanguages { get; } =
        LanguageOption.All(Localization.Loc.Instance);

    /// <summary>
    /// Toggling this re-evaluates the CanExecute of all four commands, so they are disabled while
    /// work runs.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(
        nameof(RunCommand), nameof(ExportExcelCommand), nameof(ExportPdfCommand),
        nameof(ConfirmCommand))]
    public partial bool IsBusy { get; private set; }

    /// <summary>
    /// Setting this refreshes HasResult and HasNoOrders and re-evaluates the three commands that
    /// need a plan.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasResult), nameof(HasNoOrders))]
    [NotifyCanExecuteChangedFor(
        nameof(ExportExcelCommand), nameof(ExportPdfCommand), nameof(ConfirmCommand))]
    public partial CuttingPlanResult? Result { get; private set; }

    [ObservableProperty]
    public partial LanguageOption? SelectedDocumentLanguage { get; set; }

    public bool HasResult => Result is not null;
    /// <summary>
    /// No notification is raised when Orders changes, so ActivateAsync raises one for this property
    /// after reloading.
    /// </summary>
    public bool HasNoOrders => Orders.Count == 0;
    /// <summary>
    /// RenderResult raises the change notification for this property after refilling Warnings.
    /// </summary>
    public bool HasWarnings => Warnings.Count > 0;

    [ObservableProperty]
    public partial string SummaryText { get; private set; } = string.Empty;

    /// <summary>The shown plan's material.</summary>
    [ObservableProperty]
    public partial CuttingGroupRow? SelectedGroup { get; set; }

    [ObservableProperty]
    public partial CuttingPieceRow? SelectedPiece { get; set; }

    /// <summary>The plan the drawing renders.</summary>
    public CutGroupResult? DrawnGroup => SelectedGroup?.Group;

    /// <summary>The highlighted piece's number; 0 highlights nothing.</summary>
    public int HighlightedPiece => SelectedPiece?.Number ?? 0;

    public override async Task ActivateAsync()
    {
        IReadOnlyList<CuttingOrderRow> rows = await _services.Cutting.ListOrdersAsync();
        // Ticked order ids are captured before Clear so the ticks survive the reload; an order
        // that is no longer listed loses its tick.
        ICollection<int> selected = Orders.Where(o => o.IsSelected).Select(o => o.Row.Id).ToHashSet();
        Orders.Clear();
        foreach (CuttingOrderRow row in rows)
        {
            Orders.Add(new CuttingOrderOption(
                row, row.Date.ToString(Keys.DateFormat, Loc.Culture),
                Loc.EnumText(row.Status)) { IsSelected = selected.Contains(row.Id) });
        }

        // Unticked lengths are remembered instead of ticked ones, so a newly available length
        // starts ticked. For example, 6000 unticked and 6500 ticked, reloaded as 6000, 6500 and
        // 7000, gives 6000 unticked and the other two ticked.
        ICollection<decimal> unticked = Lengths.Where(l => !l.IsChecked).Select(l => l.LengthMm).ToHashSet();
        Lengths.Clear();
        foreach (decimal mm in await _services.Cutting.AvailableLengthsAsync())
        {
            Lengths.Add(new StockLengthOption(mm) { IsChecked = !unticked.Contains(mm) });
        }

        OnPropertyChanged(nameof(HasNoOrders));
        // ??= keeps the user's earlier choice; otherwise the entry matching the UI language is
        // used, falling back to the first entry.
        SelectedDocumentLanguage ??= DocumentLanguages.FirstOrDefault(SelectsCurrentLanguage) ?? DocumentLanguages[0];

        // Notices are matched to the freshly built options by order id; a notice whose order is
        // not listed is ignored.
        foreach (SnapshotNotice notice in await _services.Snapshots.FindNoticesAsync())
        {
            CuttingOrderOption? option = Orders.FirstOrDefault(o => o.Row.Id == notice.OrderId);
            if (option is not null)
            {
                option.Snapshot = notice.State;
            }
        }
    }

    protected override void OnLanguageChanged()
    {
        // Rebuild the order texts: their date and status are culture-dependent.
        foreach (CuttingOrderOption old in Orders.ToList())
        {
            // Replacing each entry at its index keeps the list order and lets the ticks and
            // snapshot states be copied over.
            int i = Orders.IndexOf(old);
            Orders[i] = new CuttingOrderOption(
                old.Row,
                old.Row.Date.ToString(Keys.DateFormat, Loc.Culture),
                Loc.EnumText(old.Row.Status))
            { IsSelected = old.IsSelected, Snapshot = old.Snapshot };
        }
        // Re-rendering the current plan rebuilds group texts and warnings in the new culture, and
        // RenderResult keeps the shown material.
        RenderResult(Result);
    }

    [RelayCommand]
    private void SelectAll()
    {
        // Works as a toggle: if any order is unticked, all are ticked, otherwise all are unticked.
        // An empty list changes nothing.
        bool tickAll = Orders.Any(o => !o.IsSelected);
        foreach (CuttingOrderOption option in Orders)
        {
            option.IsSelected = tickAll;
        }
    }

    private bool CanRun() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanRun))]
    private Task RunAsync() => RunBusyAsync(RunPlanAsync);

    /// <summary>
    /// The checks run in a fixed order: permission, order selection, length selection, already-cut
    /// orders, then position problems. Any check that fails or is declined returns before planning,
    /// so the previous Result stays shown.
    /// </summary>
    private async Task RunPlanAsync()
    {
        if (!_services.Gate.EnsureCanOptimise())
        {
            return;
        }

        List<CuttingOrderOption> orders = Orders.Where(o => o.IsSelected).ToList();
        if (orders.Count == 0)
        {
            _services.Dialogs.ShowError(Loc[Keys.CuttingSelectOrder]);
            return;
        }

        List<decimal> lengths = Lengths.Where(l => l.IsChecked).Select(l => l.LengthMm).ToList();
        if (lengths.Count == 0)
        {
            _services.Dialogs.ShowError(Loc[Keys.CuttingSelectLength]);
            return;
        }

        // Orders with a confirmed cut are named by number in one prompt; declining it stops the
        // run.
        List<string> alreadyCut = orders.Where(o => o.Row.HasConfirmedCut).Select(o => o.Row.Number).ToList();
        if (alreadyCut.Count > 0
            && !_services.Dialogs.Confirm(
                Loc.Format(Keys.CuttingQuestionSkipUnbilled, string.Join(Keys.ListSeparator, alreadyCut))))
        {
            return;
        }

        List<int> orderIds = orders.Select(o => o.Row.Id).ToList();
        Loc loc = Loc;
        IReadOnlyCollection<PositionFailure> failures = await _services.Cutting.FindFailuresAsync(orderIds);
        IReadOnlyCollection<UnpinnedPosition> unpinned = await _services.Cutting.FindUnpinnedAsync(orderIds);
        // A null question means there is nothing to ask; a non-null one must be accepted before
        // planning continues.
        string? question = loc.PositionsQuestion(failures, unpinned);
        if (question is not null && !_services.Dialogs.Confirm(question))
        {
            return;
        }

        CuttingPlanResult run = await _services.Cutting.PlanAsync(
            orders.Select(o => o.Row.Id).ToList(), lengths);
        // The new plan replaces the old one; the shown material is kept if the new plan has a
        // group with the same key.
        RenderResult(run);
    }

    private bool CanUseResult() => Result is not null && !IsBusy;

    [RelayCommand(CanExecute = nameof(CanUseResult))]
    private Task ExportExcelAsync() => RunBusyAsync(ExportExcelBodyAsync);

    private async Task ExportExcelBodyAsync()
    {
        // Result is copied into a local so the whole export works on the plan that was current
        // when it started.
        CuttingPlanResult? result = Result;
        if (result is null || !_services.Gate.EnsureCanExport())
        {
            return;
        }

        // A single-order plan is named after its order number; otherwise the file name uses the
        // current time, formatted in the UI culture.
        string label = result.OrderNumbers.Count == 1
            ? result.OrderNumbers[0]
            : DateTime.Now.ToString(Keys.DateTimeFileFormat, Loc.Culture);
        string? target = _services.Dialogs.PickSaveFile(
            Loc[Keys.DialogSaveCutting],
            Loc.Format(Keys.DialogFileCutting, label) + ".xlsx",
            null);
        // A null path means the save dialog was cancelled.
        if (target is null)
        {
            return;
        }

        try
        {
            // The using block ends before the success message, so the file is closed by the time
            // the user is told it was saved.
            await using (FileStream stream = File.Create(target))
            {
                // The with-copy puts the result-level warnings into the plan passed to the
                // workbook; the trial flag comes from the current licence.
                CuttingWorkbook.Write(
                    stream, result.Plan with { Warnings = result.Warnings }, result.OrderNumbers,
                    DateTime.Now, Loc.Culture, _services.Licence.Current.IsTrial());
            }
            _services.Dialogs.ShowInfo(Loc.Format(Keys.DocSavedExcel, target));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            _services.Dialogs.ShowError(Loc.Format(Keys.ErrFileSave, e.Message));
        }
    }

    [RelayCommand(CanExecute = nameof(CanUseResult))]
    private Task ExportPdfAsync() => RunBusyAsync(ExportPdfBodyAsync);

    private async Task ExportPdfBodyAsync()
    {
        CuttingPlanResult? result = Result;
        if (result is null)
        {
            return;
        }

        // Non-null only when the plan covers exactly one order; it then serves as the file name
        // and the title tag and is passed on to the export.
        string? only = result.OrderNumbers.Count == 1 ? result.OrderNumbers[0] : null;
        DateOnly today = DateOnly.FromDateTime(DateTime.Now);
        // Unlike the Excel export, the date tag is formatted with the invariant culture.
        string fileTag = only ?? today.ToString(Keys.DateTimeFileFormat, System.Globalization.CultureInfo.InvariantCulture);
        Func<CutGroupKey, string> materialNames = await _services.Cutting.MaterialNamesAsync();
        CuttingCardModel model = new(
            result.Plan with { Warnings = result.Warnings }, result.OrderNumbers, materialNames);
        // The PDF uses the chosen document language, or the UI language if none is chosen.
        await _services.Pdf.ExportAsync(
            only ?? Keys.PdfFileCutting,
            Loc.Format(Keys.CuttingPdfTitle, fileTag),
            SelectedDocumentLanguage?.Code ?? Loc.Language, only, today,
            context => CuttingCardDocument.Generate(model, context));
    }

    [RelayCommand(CanExecute = nameof(CanUseResult))]
    private Task ConfirmAsync() => RunBusyAsync(ConfirmBodyAsync);

    /// <summary>
    /// Needs both the edit permission and the optimise permission; either gate can end the
    /// confirmation before any prompt.
    /// </summary>
    private async Task ConfirmBodyAsync()
    {
        if (!_services.Gate.EnsureCanEdit())
        {
            return;
        }

        CuttingPlanResult? result = Result;
        if (result is null || !_services.Gate.EnsureCanOptimise())
        {
            return;
        }

        // Each later text is placed in front of the prompt, so the final order is position
        // question, then warning note, then the main question.
        string prompt = Loc.Format(
            Keys.CuttingConfirmPrompt,
            string.Join(Keys.ListSeparator, result.OrderNumbers),
            result.Plan.UsedOffcuts.Count(), result.Plan.NewOffcuts.Count());
        if (result.Warnings.Count > 0)
        {
            prompt = Loc[Keys.ConfirmWarnings] + Keys.SentenceSeparator + prompt;
        }

        string? positionQuestion = Loc.PositionsQuestion(result.Failures, result.Unpinned);
        if (positionQuestion is not null)
        {
            prompt = positionQuestion + Keys.SentenceSeparator + prompt;
        }

        if (!_services.Dialogs.Confirm(prompt))
        {
            return;
        }

        // A non-empty list means the data no longer matches the plan; the errors are shown and the
        // plan stays displayed.
        IReadOnlyList<ValidationError> stale = await _services.Cutting.ConfirmAsync(result);
        if (stale.Count > 0)
        {
            _services.Dialogs.ShowError(string.Join(Keys.LineSeparator, stale.Select(Loc.Text)));
            return;
        }

        // The result is cleared before the reload so the confirmed plan cannot be exported or
        // confirmed again, and ActivateAsync refreshes the order rows.
        RenderResult(null);
        await ActivateAsync();
        _services.Dialogs.ShowInfo(Loc[Keys.CuttingConfirmedInfo]);
    }

    private void RenderResult(CuttingPlanResult? result)
    {
        // Keep the shown material across re-renders (a language switch).
        CutGroupKey? keep = SelectedGroup?.Group.Key;

        Result = result;
        Groups.Clear();
        Warnings.Clear();
        SummaryText = string.Empty;

        if (result is not null)
        {
            CuttingText text = new(Loc.Culture);
            foreach (CutGroupResult group in result.Plan.Groups)
            {
                Groups.Add(new CuttingGroupRow(
                    group, text.Kind(group.Key.Kind), text.GroupName(group.Key),
                    group.PieceCount, text.NewBars(group), group.OffcutsUsed,
                    text.Metres(group.MaterialMm), text.Mm(group.WasteMm),
                    text.Percent(group.WastePercent), group.NewOffcutCount,
                    group.TooLong.Count > 0));
            }

            foreach (ValidationError warning in result.Warnings)
            {
                Warnings.Add(text.Warning(warning));
            }

            // The summary's waste share is weighted over all groups. For example, 12000 mm of
            // material and 600 mm of waste give 5.00 %; zero material gives 0 instead of dividing
            // by zero.
            decimal material = result.Plan.Groups.Sum(g => g.MaterialMm);
            decimal waste = result.Plan.Groups.Sum(g => g.WasteMm);
            SummaryText = Loc.Format(
                Keys.CuttingSummary,
                result.Plan.Groups.Sum(g => g.NewBarCount),
                result.Plan.UsedOffcuts.Count(),
                result.Plan.NewOffcuts.Count(),
                text.Percent(material == 0 ? 0m : Math.Round(waste * 100m / material, 2, MidpointRounding.AwayFromZero)));
        }
        OnPropertyChanged(nameof(HasWarnings));

        // Falls back to the first group when the kept key is gone, and to null when there are no
        // groups; OnSelectedGroupChanged then refills Pieces.
        SelectedGroup = Groups.FirstOrDefault(g => keep is not null && g.Group.Key.Equals(keep))
                        ?? Groups.FirstOrDefault();
    }

    private async Task RunBusyAsync(Func<Task> action)
    {
        IsBusy = true;
        try
        {
            await action();
        }
        catch (Exception e) when (e is DbUpdateException or SqliteException or InvalidOperationException)
        {
            _services.Dialogs.ShowError(Loc.Format(Keys.ErrDatabase, e.Message));
        }
        finally
        {
            // Runs even on failure, so the commands are always enabled again.
            IsBusy = false;
        }
    }

    /// <summary>
    /// Flattens every bar of the chosen group into one piece list, bar by bar, with each piece's
    /// position inside its bar.
    /// </summary>
    partial void OnSelectedGroupChanged(CuttingGroupRow? value)
    {
        Pieces.Clear();
        if (value is not null)
        {
            CuttingText text = new(Loc.Culture);
            // Pieces carry their order in the label only when the plan spans more than one order;
            // with no Result this is false.
            bool withOrder = Result?.OrderNumbers.Count > 1;
            foreach (CutBar bar in value.Group.Bars)
            {
                foreach (PlacedPiece placed in bar.Pieces)
                {
                    Pieces.Add(new CuttingPieceRow(
                        placed.Number, bar.Number, text.Mm(placed.Piece.LengthMm),
                        text.Angles(placed.Piece), text.Mm(placed.PositionMm),
                        text.PieceLabel(placed.Piece.Label, withOrder)));
                }
            }
        }
        // DrawnGroup is computed from SelectedGroup, so its change has to be raised by hand.
        OnPropertyChanged(nameof(DrawnGroup));
        DrawingInvalidated?.Invoke(this, EventArgs.Empty);
    }

    partial void OnSelectedPieceChanged(CuttingPieceRow? value)
    {
        // HighlightedPiece is computed from SelectedPiece, so it is raised here before the host is
        // told to repaint.
        OnPropertyChanged(nameof(HighlightedPiece));
        DrawingInvalidated?.Invoke(this, EventArgs.Empty);
    }

    private bool SelectsCurrentLanguage(LanguageOption option) => option.Code == Loc.Language;
}
