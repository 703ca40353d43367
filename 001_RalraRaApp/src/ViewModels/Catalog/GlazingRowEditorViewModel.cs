using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Catalog;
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

    /// <summary>Ponuđene letvice stakla.</summary>
    public IReadOnlyList<Option<int?>> Beads { get; }

    /// <summary>Ponuđeni dihtunzi.</summary>
    public IReadOnlyList<Option<int?>> Gaskets { get; }

    /// <summary>Krući sistem nema letvicu stakla.</summary>
    public bool ShowBead => _system.Kind != SystemKind.Krucni;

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
