/*
 * Backs the dialog for adding or editing a hardware catalog item. The constructor builds the kind,
 * unit, currency and profile-system option lists. It then copies an existing item, or a new one
 * priced at zero GEL, into bindable properties before calling EndInitialization. Validate checks
 * code, name and price against the catalog limits and rejects a code found in the taken set.
 * ApplyTo writes the trimmed and parsed values back onto a Hardware.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Pricing;

namespace RalraRa.App.ViewModels.Catalog;


/// <summary>Диалог добавления/редактирования фурнитуры.</summary>
public sealed partial class HardwareEditorViewModel : EditorViewModel
{
    private readonly IReadOnlySet<string> _taken;

    public HardwareEditorViewModel(
        Loc loc, Hardware? existing,
        IEnumerable<ProfileSystem> systems,
        IReadOnlySet<string> takenCodes) : base(loc, existing is null)
    {
        _taken = takenCodes;
        Currencies = loc.EnumOptions<Currency>();
        Kinds = loc.EnumOptions<HardwareKind>();
        Units = loc.EnumOptions<HardwareUnit>();
        // The leading null option stands for hardware that applies to every profile system, and it
        // also serves as the fallback selection below.
        var sysOptions = new List<Option<int?>>
            { new(null, loc[Keys.HardwareForAll]) };
        sysOptions.AddRange(systems.Select(c =>
            new Option<int?>(c.Id, c.Code + " — " + c.Name)));
        Systems = sysOptions;

        var h = existing ?? new Hardware { Price = Money.Zero(Currency.GEL) };
        Code = h.Code;
        Name = h.Name;
        // First throws if the item holds a kind, unit or currency with no matching option, so
        // every enum value must appear in these lists.
        SelectedKind = Kinds.First(c => c.Value == h.Kind);
        SelectedUnit = Units.First(c => c.Value == h.Unit);
        Price = DecimalParser.Format(h.Price.Amount);
        SelectedCurrency = Currencies.First(c => c.Value == h.Price.Currency);
        // A ProfileSystemId missing from the supplied systems, such as 7 when only systems 1 and 2
        // are passed, falls back to the null option, so ApplyTo would then store null.
        SelectedSystem = Systems.FirstOrDefault(c => c.Value == h.ProfileSystemId)
                         ?? Systems[0];
        EndInitialization();
    }

    public IReadOnlyList<Option<Currency>> Currencies { get; }
    public IReadOnlyList<Option<HardwareKind>> Kinds { get; }
    public IReadOnlyList<Option<HardwareUnit>> Units { get; }
    public IReadOnlyList<Option<int?>> Systems { get; }

    [ObservableProperty] private string _code;
    [ObservableProperty] private string _name;
    [ObservableProperty] private Option<HardwareKind> _selectedKind;
    [ObservableProperty] private Option<HardwareUnit> _selectedUnit;
    [ObservableProperty] private string _price;
    [ObservableProperty] private Option<Currency> _selectedCurrency;
    [ObservableProperty] private Option<int?> _selectedSystem;

    protected override string AddTitleKey => Keys.HardwareAddTitle;
    protected override string EditTitleKey => Keys.HardwareEditTitle;

    public void ApplyTo(Hardware h)
    {
        h.Code = Code.Trim();
        h.Name = Name.Trim();
        h.Kind = SelectedKind.Value;
        h.Unit = SelectedUnit.Value;
        h.Price = new Money(ReinforcementEditorViewModel.ParseOrZero(Price!), SelectedCurrency.Value);
        h.ProfileSystemId = SelectedSystem.Value;
    }

    protected override void Validate(ErrorCollector errors)
    {
        var code = errors.Required(nameof(Code), Code, CatalogLimits.CodeMaxLength);
        // The clash lookup runs only when Required returns a non-null code, and that returned
        // value is what gets looked up in the set.
        if (code is not null && _taken.Contains(code))
            errors.Add(nameof(Code), Keys.ArticleExists);
        errors.Required(nameof(Name), Name, CatalogLimits.NameMaxLength);
        errors.Number(nameof(Price), Price, 0, CatalogLimits.MaxPrice, required: true);
    }
}
