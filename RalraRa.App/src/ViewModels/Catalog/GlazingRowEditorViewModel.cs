using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Catalog;
using RalraRa.Core.Catalog.Validation;
using RalraRa.Core.Common;

using Strings = jg.ti;

#pragma warning restore IDE0001
#pragma warning restore IDE0002
#pragma warning restore IDE0003
#pragma warning restore IDE0005
namespace RalraRa.App.ViewModels.Catalog;

/// <summary>Uređuje jedno staklarsko pravilo dok je njegov sistem u formi za izmjene.</summary>
public sealed partial class GlazingRowEditorViewModel : EditorViewModel
{
    /// <summary>
    /// Maps field names to the names used for validation messages; three entries rename a field and
    /// two map a name to itself. The keys must stay distinct or the initializer throws at type
    /// load.
    /// </summary>
    private static readonly Dictionary<string, string> s_fieldMap = new()
    {
        [Strings.@as()] = Strings.@as(),
        [Strings.aT()] = Strings.aT(),
        [Strings.Jb()] = Strings.at(),
        [Strings.JC()] = Strings.aU(),
        [Strings.Jc()] = Strings.au(),
    };

    /// <summary>Sistem.</summary>
    private readonly ProfileSystem _system;

    /// <summary>Lista dopunskih dijelova.</summary>
    private readonly IReadOnlyList<Hardware> _hardware;

    /// <summary>
    /// Rules of the same system, held so a new range can be checked against the existing ones.
    /// </summary>
    private readonly IReadOnlyList<GlazingRule> _rows;

    /// <summary>
    /// Opens the row of <paramref name="system"/> (a new one when <paramref name="row"/> is null);
    /// <paramref name="rows"/> are the system's other rows, for the overlap check.
    /// </summary>
    public GlazingRowEditorViewModel(Loc loc, ProfileSystem system, IReadOnlyList<Hardware> hardware,
        IReadOnlyList<GlazingRule> rows, GlazingRow? row)
        : base(loc, row is null)
    {
        _system = system;
        _hardware = hardware;
        _rows = rows;
        // The first entry of each list is "none"; archived pieces are offered only when the row
        // already uses them.
        Beads = [new Option<int?>(null, loc["Editor_Glazing_None"]),
            .. system.Profiles.Where(p => p.Role == ProfileRole.Bead && (!p.IsArchived || p.Id == row?.BeadProfileId))
                .OrderBy(p => p.Code).Select(p => new Option<int?>(p.Id, p.Code + " — " + p.Name))];
        Gaskets = [new Option<int?>(null, loc["Editor_Glazing_None"]),
            .. hardware.Where(h => h.Kind == HardwareKind.Gasket && h.Unit == HardwareUnit.Metre
                    && (h.ProfileSystemId is null || h.ProfileSystemId == system.Id)
                    && (!h.IsArchived || h.Id == row?.InnerGasketId || h.Id == row?.OuterGasketId))
                .OrderBy(h => h.Code).Select(h => new Option<int?>(h.Id, h.Code + " — " + h.Name))];
        FromMm = row is null ? string.Empty : DecimalParser.Format(row.FromMm);
        // A single thickness shows an empty upper bound, which reads back as the lower one.
        ToMm = row is null || row.ToMm == row.FromMm ? string.Empty : DecimalParser.Format(row.ToMm);
        SelectedBead = Beads.FirstOrDefault(o => o.Value == row?.BeadProfileId) ?? Beads[0];
        SelectedInner = Gaskets.FirstOrDefault(o => o.Value == row?.InnerGasketId) ?? Gaskets[0];
        SelectedOuter = Gaskets.FirstOrDefault(o => o.Value == row?.OuterGasketId) ?? Gaskets[0];
        EndInitialization();
    }

    /// <summary>Ponuđene letvice stakla.</summary>
    public IReadOnlyList<Option<int?>> Beads { get; }

    /// <summary>Ponuđeni dihtunzi.</summary>
    public IReadOnlyList<Option<int?>> Gaskets { get; }

    /// <summary>Krući sistem nema letvicu stakla.</summary>
    public bool ShowBead => _system.Kind != SystemKind.CurtainWall;

    /// <summary>Lista dihtunga ima samo jednu stavku.</summary>
    public bool HasNoGaskets => Gaskets.Count == 1;

    /// <summary>Debljine se unose kao tekst.</summary>
    [ObservableProperty] private string _fromMm = "";

    /// <summary>Prazno znači da je gornja granica jednaka donjoj.</summary>
    [ObservableProperty] private string _toMm = "";

    /// <summary>Izabrana letvica stakla.</summary>
    [ObservableProperty] private Option<int?> _selectedBead;

    /// <summary>Unutrašnji dihtung.</summary>
    [ObservableProperty] private Option<int?> _selectedInner;

    /// <summary>Spoljni dihtung.</summary>
    [ObservableProperty] private Option<int?> _selectedOuter;

    /// <inheritdoc />
    protected override string AddTitleKey => Strings.Ja();

    /// <inheritdoc />
    protected override string EditTitleKey => Strings.JB();

    /// <summary>
    /// The thicknesses must read as numbers; the rule itself is checked by the catalog validator,
    /// whose field names are mapped to this form's fields.
    /// </summary>
    protected override void Validate(ErrorCollector errors)
    {
        var from = errors.Number(nameof(FromMm), FromMm, 0m, GlazingRuleValidator.MaxThicknessMm, true, true);
        var to = errors.Number(nameof(ToMm), ToMm, 0m, GlazingRuleValidator.MaxThicknessMm, true, false);
        if (from is null || (to is null && !string.IsNullOrWhiteSpace(ToMm)))
            return;
        foreach (var error in GlazingRuleValidator.Validate(ToRule(), _system, _hardware, _rows))
            errors.Add(s_fieldMap.GetValueOrDefault(error.Field, error.Field), error);
    }

    /// <summary>Sklapa uneseno pravilo.</summary>
    public GlazingRule ToRule() => new()
    {
        ProfileSystemId = _system.Id,
        FromMm = DecimalParser.TryParse(FromMm, out var f) ? f : decimal.Zero,
        ToMm = string.IsNullOrWhiteSpace(ToMm)
            ? (DecimalParser.TryParse(FromMm, out var fallback) ? fallback : decimal.Zero)
            : (DecimalParser.TryParse(ToMm, out var t) ? t : decimal.Zero),
        BeadProfileId = ShowBead ? SelectedBead.Value : null,
        InnerGasketId = SelectedInner.Value,
        OuterGasketId = SelectedOuter.Value,
    };
}
