/*
 * Drives the product constructor page: it keeps the construction being drawn, the catalog it is
 * checked and priced against, and the lists and pickers the page binds to. Every pick or field
 * change is sent through Modify as one undoable edit, and the _suppressEdit flag stops fields set
 * from code from being recorded as edits. Each history change calls RefreshOutputs, which reruns
 * the analysis, rebuilds the bill of materials and refreshes the bindings and the drawing.
 * ActivateAsync must load the catalog before an opened order line's construction replaces the
 * history. The bill can be added to an order or, after the licence gate allows it, exported to an
 * xlsx workbook.
 */
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using RalraRa.Licensing;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.App.ViewModels;
using RalraRa.App;
using RalraRa.Core.Bom;
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;
using RalraRa.Core.Pricing;
using RalraRa.Data;
using RalraRa.Data.Services;
using RalraRa.Reports.Bom;

namespace RalraRa.App.ViewModels.Constructor;


/// <summary>
/// Модель представления конструктора изделия для выбранной строки заказа.
/// </summary>
public sealed partial class ConstructorViewModel : PageViewModel
{
    private const int DefinitionSchemaVersion = 2000;

    private const int NarrowOverlapTextWidth = 240;

    private readonly IDbContextFactory<RalraRaDbContext> _dbContextFactory;

    private readonly IDialogService _dialogs;

    private readonly LicenceService _licensing;

    /// <summary>
    /// Asked before an export; when EnsureCanExport returns false, ExportBom stops before any file
    /// dialog opens.
    /// </summary>
    private readonly LicenceGate _gate;

    /// <summary>
    /// AddItemToOrderAsync adds each new order position through this service.
    /// </summary>
    private readonly OrderService _orders;

    private readonly CustomerService _customers;

    private readonly Navigator _navigator;

    /// <summary>
    /// Set while an order line is open here; EditRequest, HasOrderEdit and ApplyToOrderLabel read
    /// it, and EndOrderEdit clears it.
    /// </summary>
    private OrderItemEditRequest? _orderEdit;

    private Construction? _baseDefinition;

    private ConstructionHistory? _history;

    /// <summary>
    /// While true, the On...Changed handlers below ignore property changes, so fields can be filled
    /// from the construction without each value becoming an edit.
    /// </summary>
    private bool _suppressEdit;

    // ─── The state and services the parts of this page share ──────────────────

    private readonly IReadOnlyList<Option<Currency>> _quoteCurrencies;

    /// <summary>Lari per unit of each currency, for the bill's prices.</summary>
    private IReadOnlyDictionary<Currency, decimal> _rates = new Dictionary<Currency, decimal>();

    /// <summary>The construction shown before an order line was opened here, to return to on cancel.</summary>
    private Construction? _orderEditBackup;

    /// <summary>The opened order line's construction, put into the history once the catalog is loaded.</summary>
    private Construction? _orderEditReference;

    /// <summary>
    /// Stores the services, builds every picker and subscribes to its Picked event, then fills the
    /// option lists; the catalog is still null at this point, because it only loads in
    /// ActivateAsync.
    /// </summary>
    public ConstructorViewModel(Loc loc, IDbContextFactory<RalraRaDbContext> dbContextFactory, IDialogService dialogs,
        LicenceService licensing, LicenceGate gate, OrderService orders, CustomerService customers, Navigator navigator)
        : base(loc)
    {
        _dbContextFactory = dbContextFactory;
        _dialogs = dialogs;
        _licensing = licensing;
        _gate = gate;
        _orders = orders;
        _customers = customers;
        _navigator = navigator;
        // One localized option for each Currency value; the chosen one sets the currency the bill
        // is priced in.
        _quoteCurrencies = loc.EnumOptions<Currency>();

        // The order of the profile pickers matches the defaults RefreshProfilePickers hands them.
        ProfilePickers =
        [
            new ProfilePicker("Constructor_FrameProfile", c => c.FrameProfileCode, (c, v) => c.FrameProfileCode = v, ProfileRole.Frame),
            new ProfilePicker("Constructor_VentFrameProfile", c => c.VentFrameProfileCode, (c, v) => c.VentFrameProfileCode = v, ProfileRole.VentFrame),
            new ProfilePicker("Constructor_MullionProfile", c => c.MullionProfileCode, (c, v) => c.MullionProfileCode = v, ProfileRole.Mullion)
                { CurtainWallLabelKey = "Constructor_CurtainMullionProfile" },
            new ProfilePicker("Constructor_TransomProfile", c => c.TransomProfileCode, (c, v) => c.TransomProfileCode = v, ProfileRole.Transom, ProfileRole.Mullion)
                { CurtainWallLabelKey = "Constructor_CurtainTransomProfile" },
            new ProfilePicker("Constructor_SashProfile", c => c.SashProfileCode, (c, v) => c.SashProfileCode = v, ProfileRole.Sash),
            new ProfilePicker("Constructor_BeadProfile", c => c.BeadProfileCode, (c, v) => c.BeadProfileCode = v, ProfileRole.Bead),
            new ProfilePicker("Constructor_CapProfile", c => c.CapProfileCode, (c, v) => c.CapProfileCode = v, ProfileRole.Cap),
            new ProfilePicker("Constructor_PressurePlateProfile", c => c.PressurePlateProfileCode, (c, v) => c.PressurePlateProfileCode = v, ProfileRole.PressurePlate),
            new ProfilePicker("Constructor_StulpProfile", c => c.StulpProfileCode, (c, v) => c.StulpProfileCode = v, ProfileRole.Stulp),
            new ProfilePicker("Constructor_ThresholdProfile", c => c.ThresholdProfileCode, (c, v) => c.ThresholdProfileCode = v, ProfileRole.Threshold),
        ];
        // One picker for each hardware kind except Gasket, because gaskets have their own inner
        // and outer pickers on the next line.
        HardwarePickers = Enum.GetValues<HardwareKind>().Where(k => k != HardwareKind.Gasket).Select(k => new HardwarePicker(k)).ToList();
        GasketPickers = [new GasketPicker("Constructor_InnerGasket", inner: true), new GasketPicker("Constructor_OuterGasket", inner: false)];
        // These three pickers read and write the selected node, not the whole construction: when
        // nothing is selected, or the node is of another kind, the getter gives null and the
        // setter does nothing.
        FieldSashPicker = new ProfilePicker("Constructor_FieldSashProfile",
            c => SelectedFieldIn(c)?.SashProfileCode, (c, v) => { if (SelectedFieldIn(c) is { } f) f.SashProfileCode = v; }, ProfileRole.Sash);
        PaneBeadPicker = new ProfilePicker("Constructor_PaneBead",
            c => SelectedFieldIn(c)?.BeadProfileCode, (c, v) => { if (SelectedFieldIn(c) is { } f) f.BeadProfileCode = v; }, ProfileRole.Bead);
        // A divider may take either a mullion or a transom profile.
        DividerPicker = new ProfilePicker("Constructor_DividerProfile",
            c => SelectedSplitIn(c)?.ProfileCode, (c, v) => { if (SelectedSplitIn(c) is { } s) s.ProfileCode = v; }, ProfileRole.Mullion, ProfileRole.Transom);

        // A pick in any picker is one edit of the construction, so it can be undone.
        foreach (var picker in ProfilePickers.Append(FieldSashPicker).Append(PaneBeadPicker).Append(DividerPicker))
            picker.Picked += (_, code) => Modify(c => picker.Apply(c, code));
        foreach (var picker in HardwarePickers)
            picker.Picked += (_, code) => Modify(c => picker.Apply(c, code));
        // A gasket pick changes only the selected pane and marks its glazing as picked by hand, so
        // a later glass change leaves these gaskets alone (see OnSelectedGlassChanged).
        foreach (var picker in GasketPickers)
            picker.Picked += (_, code) => Modify(c =>
            {
                if (SelectedFieldIn(c) is { } pane)
                {
                    picker.Apply(pane, code);
                    pane.GlazingByHand = true;
                }
            });

        RefreshOptions();
    }

    /// <summary>The catalog the construction is drawn, checked and priced against; null before it loads.</summary>
    public ConstructionCatalog? Catalog { get; private set; }

    [ObservableProperty]
    public partial bool HasCatalog { get; private set; }

    /// <summary>
    /// The option lists the page's choosers bind to; each starts empty.
    /// </summary>
    [ObservableProperty]
    public partial IReadOnlyList<Option<ConstructionType>> Types { get; private set; } = [];

    [ObservableProperty]
    public partial IReadOnlyList<Option<string>> Systems { get; private set; } = [];

    [ObservableProperty]
    public partial IReadOnlyList<Option<string>> Colors { get; private set; } = [];

    [ObservableProperty]
    public partial IReadOnlyList<Option<string>> Glasses { get; private set; } = [];

    [ObservableProperty]
    public partial IReadOnlyList<Option<FieldFill>> Fills { get; private set; } = [];

    [ObservableProperty]
    public partial IReadOnlyList<Option<HingeSide>> Hinges { get; private set; } = [];

    [ObservableProperty]
    public partial IReadOnlyList<Option<OpeningDirection>> Directions { get; private set; } = [];

    [ObservableProperty]
    public partial IReadOnlyList<Option<SlideDirection>> SlideDirections { get; private set; } = [];

    /// <summary>The fills offered for the selected field; a fill the construction does not take says why.</summary>
    public IReadOnlyList<FillOption> AvailableFills =>
        Fills.Select(o => new FillOption(o.Value, o.Display, FillRefusal(o.Value))).ToList();

    public IReadOnlyList<ProfilePicker> ProfilePickers { get; }
    public IReadOnlyList<HardwarePicker> HardwarePickers { get; }
    public IReadOnlyList<GasketPicker> GasketPickers { get; }
    public ProfilePicker FieldSashPicker { get; }
    public ProfilePicker PaneBeadPicker { get; }
    public ProfilePicker DividerPicker { get; }

    /// <summary>
    /// The selected split's position measured from the start of its host; PositionFromEndText
    /// measures the same split from the other end.
    /// </summary>
    [ObservableProperty]
    public partial string PositionFromStartText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string PositionFromEndText { get; set; } = string.Empty;

    public string OpeningLabel => Loc["Constructor_Direction"];
    /// <summary>
    /// Curtain walls use their own label for the fill chooser.
    /// </summary>
    public string FillLabel => Loc[IsCurtainWall ? "Constructor_CurtainWallFills" : "Constructor_Fill"];

    /// <summary>The order line opened here for editing, or null.</summary>
    public OrderItemEditRequest? EditRequest => _orderEdit;
    public bool HasOrderEdit => _orderEdit is not null;
    public string OrderEditNotice => OrderItemBannerText;
    /// <summary>
    /// The button saves back to the opened line when one is being edited, and otherwise adds a new
    /// position.
    /// </summary>
    public string ApplyToOrderLabel => Loc[_orderEdit is null ? "Constructor_AddToOrder" : "Constructor_SaveToOrder"];

    /// <summary>The drawing changed; the view paints it again.</summary>
    public event EventHandler? DrawingInvalidated;

    public override async Task ActivateAsync()
    {
        await LoadAsync();
        // An order line opened from an order replaces the construction once the catalog is there.
        ResetHistoryToOrderEditReference();
        // Recalculated after the reset, so the analysis and the bill use the loaded catalog and
        // the construction that is now current.
        RefreshOutputs();
    }

    /// <summary>
    /// Looks the selected id up in the construction it is given, so lambdas passed to Modify change
    /// the construction Modify hands them; the result is null when nothing is selected or the node
    /// is not a field.
    /// </summary>
    private FieldNode? SelectedFieldIn(Construction c) => SelectedNodeId is { } id ? c.Find(id) as FieldNode : null;

    private SplitNode? SelectedSplitIn(Construction c) => SelectedNodeId is { } id ? c.Find(id) as SplitNode : null;

    private static bool IsSystemAvailable(ProfileSystem system) => system.IsActive;

    /// <summary>
    /// Builds the display as code, a dash, then name: code "S70" and name "Base" show as "S70 —
    /// Base".
    /// </summary>
    private static Option<string> Option(string code, string name) => new(code, code + " — " + name);

    /// <summary>The default profile of a role in the construction's system.</summary>
    private string? Resolved(ProfileRole role) =>
        SystemProfile is { } system ? DefaultProfiles.Of(system, role)?.Code : null;

    /// <summary>
    /// Null means the fill is allowed. The first matching arm wins: a curtain wall that refuses
    /// DoorLeaf gets the curtain wall message, and one that allows it still gets the door-leaf
    /// message, since a curtain wall is not a door. A null construction matches neither arm and
    /// yields null.
    /// </summary>
    private string? FillRefusal(FieldFill fill) => Construction switch
    {
        { Type: ConstructionType.CurtainWall } when !CurtainWalls.Allows(fill) => Loc["Validation_CurtainWall_Fill"],
        { Type: not ConstructionType.Door } when fill == FieldFill.DoorLeaf => Loc["Validation_Construction_DoorLeafOnlyInDoor"],
        _ => null,
    };

    /// <summary>Every change of the history redraws and recalculates the page.</summary>
    private void OnHistoryChanged(object? sender, EventArgs e) => RefreshOutputs();

    /// <summary>
    /// The analysis runs before the bill because Bom_Recalculate reads Analysis for its validation
    /// warnings.
    /// </summary>
    private void RefreshOutputs()
    {
        RefreshAnalysis();
        Bom_Recalculate();
        NotifyHistoryStateChanged();
        NotifyGeometryChanged();
        NotifyUnpinned();
        NotifyReinforcement();
    }

    private void NotifyHistoryStateChanged()
    {
        OnPropertyChanged(nameof(Construction));
        // Undo and redo are enabled again from the new history state.
        UndoCommand.NotifyCanExecuteChanged();
        RedoCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Every text read from the geometry is read again and the drawing repainted.</summary>
    private void NotifyGeometryChanged()
    {
        // An empty property name tells WPF bindings that every property has changed.
        OnPropertyChanged(string.Empty);
        DrawingInvalidated?.Invoke(this, EventArgs.Empty);
    }

    private void RefreshParameterEditors()
    {
        RefreshOptions();
        RefreshAnalysis();
    }

    private void RefreshHardwarePickers() => OnPropertyChanged(nameof(HardwarePickers));

    private void RefreshCurtainWallPickers()
    {
        OnPropertyChanged(nameof(IsCurtainWall));
        OnPropertyChanged(nameof(GridRowsLabel));
    }

    private void NotifyCommands()
    {
        // Re-asks every command whose availability depends on the selection, the catalog or an
        // open order line.
        ApplyTemplateCommand.NotifyCanExecuteChanged();
        AddToOrderCommand.NotifyCanExecuteChanged();
        SaveEditCommand.NotifyCanExecuteChanged();
        EditCommand.NotifyCanExecuteChanged();
        ResetGlazingCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Ends the order line edit: the page no longer saves to or returns to the order.</summary>
    private void EndOrderEdit()
    {
        _orderEdit = null;
        // With no backup kept, a cancel no longer returns to the construction shown before the
        // order line was opened.
        _orderEditBackup = null;
        ApplyOrderEditChrome();
        NotifyCommands();
    }

    /// <summary>Adds the drawn construction to an order as a new position.</summary>
    private async Task AddItemToOrderAsync(int orderId, string name, int quantity)
    {
        var item = new RalraRa.Core.Orders.OrderItem { Name = name, Quantity = quantity };
        // Requires a construction; the null-forgiving operator means a null Construction here
        // fails inside SetConstruction.
        item.SetConstruction(Construction!);
        // The thumbnail is a PNG of the current drawing, stored with the new position.
        item.Thumbnail = ExportThumbnailPng();
        await _orders.AddItemAsync(orderId, item);
    }

    /// <summary>The pane's glazing follows the glazing table again instead of the hand-picked one.</summary>
    [RelayCommand(CanExecute = nameof(CanResetGlazing))]
    private void ResetGlazing() => Modify(c =>
    {
        // Without a selected pane or a loaded catalog the edit changes nothing.
        if (SelectedFieldIn(c) is { } pane && Catalog is { } catalog)
        {
            pane.GlazingByHand = false;
            GlazingTable.Apply(c, pane, catalog);
        }
    });

    /// <summary>
    /// Only a selected field with no Inner node whose glazing was picked by hand can be reset.
    /// </summary>
    private bool CanResetGlazing() => SelectedField is { Inner: null, GlazingByHand: true };

    // ─── Edits made in the page's fields go into the construction as one undoable step ───

    partial void OnSelectedTypeChanged(Option<ConstructionType>? value)
    {
        // Only a real type change is recorded; MissingRolesText names the profile roles that are
        // missing when the edit is refused.
        if (!_suppressEdit && value is { } type && Construction is { } c && c.Type != type.Value)
            Modify(x => x.Type = type.Value, MissingRolesText);
    }

    partial void OnSelectedSystemChanged(Option<string>? value)
    {
        // Codes are compared through ConstructionCatalog.SameCode, so choosing a code that matches
        // the current system is not a change.
        if (!_suppressEdit && value?.Value is { } code && Construction is { } c && !ConstructionCatalog.SameCode(c.SystemCode, code))
            Modify(x => ConstructionEditor.ChangeSystem(x, code), MissingRolesText);
    }

    partial void OnSelectedColorChanged(Option<string>? value)
    {
        // A null value clears the colour; ExportBom then shows the default colour text.
        if (!_suppressEdit && Construction is { } c && !ConstructionCatalog.SameCode(c.ColorCode, value?.Value))
            Modify(x => x.ColorCode = value?.Value);
    }

    partial void OnWidthTextChanged(string value)
    {
        // Width and height are resized together, so a width change keeps the current height.
        if (!_suppressEdit)
            ApplyNumber(value, c => c.WidthMm, (c, width) => ConstructionEditor.Resize(c, width, c.HeightMm));
    }

    partial void OnHeightTextChanged(string value)
    {
        if (!_suppressEdit)
            ApplyNumber(value, c => c.HeightMm, (c, height) => ConstructionEditor.Resize(c, c.WidthMm, height));
    }

    partial void OnHasThresholdChanged(bool value)
    {
        if (!_suppressEdit && Construction is { } c && c.HasThreshold != value)
            Modify(x => x.HasThreshold = value);
    }

    partial void OnSelectedFillChanged(FillOption? value)
    {
        // The fill must be enabled and differ from the field's current fill; the field is found
        // again by id inside the edit.
        if (!_suppressEdit && value is { IsEnabled: true } fill && SelectedField is { } field && field.Fill != fill.Value)
            Modify(c =>
            {
                if (SelectedFieldIn(c) is { } f)
                    ConstructionEditor.SetFill(c, f, fill.Value);
            });
    }

    partial void OnSelectedHingeChanged(Option<HingeSide>? value)
    {
        // Hinge, direction, slide side, track and key lock each change only the selected field.
        if (!_suppressEdit && value is { } hinge)
            MutateSelected(f => f.Hinge = hinge.Value);
    }

    partial void OnSelectedDirectionChanged(Option<OpeningDirection>? value)
    {
        if (!_suppressEdit && value is { } direction)
            MutateSelected(f => f.Direction = direction.Value);
    }

    partial void OnSelectedSlideToChanged(Option<SlideDirection>? value)
    {
        if (!_suppressEdit && value is { } slide)
            MutateSelected(f => f.SlideTo = slide.Value);
    }

    partial void OnSelectedTrackChanged(Option<int>? value)
    {
        if (!_suppressEdit && value is { } track)
            MutateSelected(f => f.Track = track.Value);
    }

    partial void OnHasKeyLockChanged(bool value)
    {
        if (!_suppressEdit)
            MutateSelected(f => f.HasKeyLock = value);
    }

    partial void OnSelectedGlassChanged(Option<string>? value)
    {
        // With no field selected a glass change is ignored and no edit is recorded.
        if (_suppressEdit || SelectedField is null)
            return;
        Modify(c =>
        {
            if (SelectedFieldIn(c) is not { } pane)
                return;
            pane.GlassCode = value?.Value;
            // A new glass takes its bead and gaskets from the glazing table unless they were picked by hand.
            if (Catalog is { } catalog && !pane.GlazingByHand)
                GlazingTable.Apply(c, pane, catalog);
        });
    }

    partial void OnPositionFromStartTextChanged(string value)
    {
        // The split is taken from the current construction, and the edit finds it again by id.
        if (!_suppressEdit && SelectedSplit is { } split)
            ApplyNumber(value, _ => split.PositionMm, (c, position) => ConstructionEditor.SetSplitPosition(c, split.Id, position));
    }

    partial void OnPositionFromEndTextChanged(string value)
    {
        if (!_suppressEdit && SelectedSplit is { } split && Construction is { } construction)
        {
            // The host length is read once before the edit. With a host of 1500 mm and a split at
            // 600 mm the end text shows 900, and typing 1000 moves the split to 500.
            var host = HostLength(construction, split);
            ApplyNumber(value, _ => host - split.PositionMm, (c, distance) => ConstructionEditor.SetSplitPosition(c, split.Id, host - distance));
        }
    }

    partial void OnGridColumnsTextChanged(string value)
    {
        // Column distances are only edited on a curtain wall whose geometry has been computed;
        // CurtainWallGrid.Columns gives the current values the text is compared with.
        if (!_suppressEdit && Geometry is { } geometry && IsCurtainWall)
            ApplyRange(value, CurtainWallGrid.Columns(geometry), (c, distances) => CurtainWallGrid.SetColumns(c, geometry, distances));
    }

    partial void OnGridRowsTextChanged(string value)
    {
        if (!_suppressEdit && Geometry is { } geometry && IsCurtainWall)
        {
            // Rows are edited for the grid column that is selected.
            var column = SelectedGridColumn;
            ApplyRange(value, CurtainWallGrid.Rows(geometry, column), (c, distances) => CurtainWallGrid.SetRows(c, geometry, column, distances));
        }
    }

    partial void OnSelectedShapeKindChanged(Option<ShapeKind>? value)
    {
        // Choosing the current kind keeps its parameters; a new kind starts from its defaults
        // sized to the construction's width and height.
        if (!_suppressEdit && value is { } kind)
            ApplyShape((c, current) => current.Kind == kind.Value ? current : ShapeParameters.Default(kind.Value, c.WidthMm, c.HeightMm));
    }

    partial void OnShapeLeftTextChanged(string value) => ApplyShape(value, (p, v) => p with { LeftHeightMm = v });

    partial void OnShapeRightTextChanged(string value) => ApplyShape(value, (p, v) => p with { RightHeightMm = v });

    /// <summary>
    /// Flat and ridge pass allowZero: true, so 0 is accepted for them; the left and right heights
    /// do not pass it.
    /// </summary>
    partial void OnShapeFlatTextChanged(string value) => ApplyShape(value, (p, v) => p with { FlatMm = v }, allowZero: true);

    partial void OnShapeRidgeTextChanged(string value) => ApplyShape(value, (p, v) => p with { RidgeXMm = v }, allowZero: true);

    /// <summary>
    /// Field numbers and the outside view only change how the drawing looks, so they repaint
    /// without recalculating.
    /// </summary>
    partial void OnShowFieldNumbersChanged(bool value) => DrawingInvalidated?.Invoke(this, EventArgs.Empty);

    partial void OnIsOutsideViewChanged(bool value) => DrawingInvalidated?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// A currency change reprices the bill only; the construction and the history stay as they are.
    /// </summary>
    partial void OnSelectedQuoteCurrencyChanged(Option<Currency>? value) => Bom_Recalculate();

    partial void OnSelectedNodeIdChanged(Guid? value)
    {
        // A new selection changes which profiles the pickers show, the property editors, the
        // commands' availability and every bound text.
        RefreshProfilePickers();
        RefreshProperties();
        NotifyCommands();
        NotifyGeometryChanged();
    }

    /// <summary>Choosing an error that names a node selects that node.</summary>
    partial void OnSelectedErrorChanged(ConstructionErrorItem? value)
    {
        if (value?.NodeId is { } id)
            SelectedNodeId = id;
    }

    /// <summary>The missing roles named in the interface language, for a refused edit.</summary>
    private string MissingRolesText(IReadOnlyList<ProfileRole> roles) => string.Join(Loc.ListSeparator, roles.Select(r => Loc.EnumText(r)));

    /// <summary>The construction's warnings under the bill: its check errors and the glazing issues.</summary>
    private IEnumerable<string> ValidationWarnings(Construction construction, ConstructionCatalog catalog) =>
        (Analysis?.Errors.Select(Loc.Text) ?? []).Concat(GlazingIssueTexts(construction, catalog));

    public override string TitleKey => "Menu_Constructor";

    public override string IconGlyph => RalraRa.App.UI.Icons.Constructor;

    [ObservableProperty]
    public partial BillOfMaterials? Bom { get; private set; }

    [ObservableProperty]
    public partial ListCollectionView? BomRows { get; private set; }

    [ObservableProperty]
    public partial string BomTotalText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial IReadOnlyList<string> BomWarnings { get; private set; } = [];

    public bool HasBomWarnings => BomWarnings.Count > 0;

    /// <summary>Валюты расчета спецификации.</summary>
    public IReadOnlyList<Option<Currency>> QuoteCurrencies => _quoteCurrencies;

    [ObservableProperty]
    public partial Option<Currency>? SelectedQuoteCurrency { get; set; }

    /// <summary>Показывать номера полей.</summary>
    [ObservableProperty]
    public partial bool ShowFieldNumbers { get; set; }

    /// <summary>Пересчитывает спецификацию материалов по текущей конструкции.</summary>
    private void Bom_Recalculate()
    {
        Construction? construction = Construction;
        // Without a construction, a catalog or a quote currency, the bill, its rows, total and
        // warnings are all cleared.
        if (construction is null || Catalog is null || SelectedQuoteCurrency is null)
        {
            Bom = null;
            BomRows = null;
            BomTotalText = string.Empty;
            BomWarnings = [];
            return;
        }

        // Prices are converted with the stored rates into the chosen quote currency.
        BillOfMaterials bom = BomCalculator.Calculate(
            construction,
            Catalog,
            new BomPricing(new CurrencyConverter(_rates), SelectedQuoteCurrency.Value));
        BomText text = new(Loc.Culture);
        // A header is built for every group, including groups with no lines, and each line shares
        // its group's single header object.
        Dictionary<BomGroup, BomGroupHeader> headers = Enum.GetValues<BomGroup>()
            .ToDictionary(group => group, group => new BomGroupHeader(group, text.Enum(group), text.Money(bom.GroupTotal(group).Amount)));
        // A line with no piece price or total price shows Keys.NoAmount in that column.
        ListCollectionView rows = new(bom.Lines
            .Select(line => new BomRow(
                headers[line.Group],
                text.Element(line),
                line.Code,
                line.Name,
                line.ColorCode ?? string.Empty,
                text.Size(line),
                text.Angles(line),
                text.Area(line),
                text.Quantity(line),
                line.PiecePrice is { } piece ? text.Money(piece.Amount) : Keys.NoAmount,
                line.TotalPrice is { } total ? text.Money(total.Amount) : Keys.NoAmount))
            .ToList());
        // Rows are grouped by the header object itself, not by the group enum, so the header's
        // text reaches the group header template.
        rows.GroupDescriptions.Add(new PropertyGroupDescription(nameof(BomRow.Header)));

        Bom = bom;
        BomRows = rows;
        // When some prices are missing, the total is followed by a note that the estimate is
        // incomplete.
        BomTotalText = text.Format(Keys.Total, bom.Currency) + ": " + text.Money(bom.Total.Amount)
            + (bom.IsPriceComplete ? "" : "  (" + text[Keys.EstimateIsIncomplete] + ")");
        // The bill's own warnings come first, then the check errors and glazing issues.
        var warnings = new List<string>();
        warnings.AddRange(bom.Warnings.Select(text.Warning));
        warnings.AddRange(ValidationWarnings(construction, Catalog));
        BomWarnings = warnings.AsReadOnly();
    }

    [RelayCommand]
    private void ExportBom()
    {
        BillOfMaterials? bom = Bom;
        Construction? construction = Construction;
        // An empty or missing bill, or no construction, ends with an error message and nothing is
        // written.
        if (bom is null || bom.Lines.Count == 0 || construction is null)
        {
            _dialogs.ShowError(Loc[Keys.NodeOccursWhenConstructorSizeComplete]);
            return;
        }
        if (!_gate.EnsureCanExport()) return;

        // The width×height text goes into the suggested file name.
        string size = FormatMm(construction.WidthMm) + "×" + FormatMm(construction.HeightMm);
        string? path = _dialogs.PickSaveFile(
            Loc[Keys.ExportBomXlsxTitle],
            Loc.Format(Keys.ExportBomFileNameFormat, size) + ".xlsx");
        // A cancelled save dialog ends the export quietly.
        if (path is null) return;

        // If the system or colour is not found in the catalog, the raw system code or the default
        // colour text is used instead.
        ProfileSystem? system = Catalog?.FindSystem(construction.SystemCode);
        Color? color = Catalog?.FindColor(construction.ColorCode);
        string title = Loc.Format(Keys.ExportBomTitleFormat,
            Loc.EnumText(construction.Type), FormatMm(construction.WidthMm), FormatMm(construction.HeightMm));
        IReadOnlyList<string> meta =
        [
            Loc.Format(Keys.SystemFormat, system is null ? construction.SystemCode : $"{system.Code} — {system.Name}"),
            Loc.Format(Keys.ColorFormat, color is null ? Loc[Keys.NodeDefaultColor] : $"{color.Code} — {color.Name}"),
            Loc.Format(Keys.ExportBomCreatedFormat, DateTime.Now.ToString("dd.MM.yyyy", Loc.Culture))
        ];
        var document = new BomDocumentInfo(title, meta);

        try
        {
            // The using block closes the file before the success message reports its path.
            using (FileStream stream = File.Create(path))
            {
                // The current licence's trial state is passed to the workbook writer.
                BomWorkbook.Write(stream, bom, document, Loc.Culture, _licensing.Current.IsTrial());
            }
            _dialogs.ShowInfo(Loc.Format(Keys.BomSavedFormat, path));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError(Loc.Format(Keys.FileSaveErrorFormat, ex.Message));
        }
    }

    private static Dictionary<Currency, decimal> ToRateMap(IEnumerable<CurrencyRate> rates)
    {
        // Rates of zero or below are dropped, so those currencies have no entry; ToDictionary
        // throws if one currency appears twice with a positive rate.
        return rates
            .Where(rate => rate.RateToGel > 0)
            .ToDictionary(rate => rate.Currency, rate => rate.RateToGel);
    }
}
