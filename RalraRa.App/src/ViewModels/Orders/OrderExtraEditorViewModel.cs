/*
 * Edits one order line that is either taken from the catalog of extras or entered freely, and
 * hands the result back as a separate copy through CreateLine. The constructor builds the source,
 * owner and unit options, copies the incoming line into _line and fills the bound fields while
 * _synchronizing is set, so the change hooks do nothing until the single Synchronize call at the
 * end. Synchronize rebuilds _line from the selected source and, for catalog lines, runs the apply
 * delegate with the chosen position and copies the results back into the fields. Changing the
 * source, the owner or either manual flag reruns Synchronize. Validate and CreateLine both branch
 * on IsFree and the CanEdit flags, so the fields that are checked are the ones written to the
 * result.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;
using RalraRa.Core.Pricing;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>Редактор одной строки заказа: выпись из каталога либо произвольная работа, материал или услуга.</summary>
public sealed partial class OrderExtraEditorViewModel : EditorViewModel
{
    private readonly IReadOnlyList<OrderItem> _items;
    private readonly IReadOnlyList<Extra> _catalog;
    /// <summary>
    /// Synchronize reads name, unit, cost, quantity and price back from _line right after this
    /// call, so the delegate's work shows only through changes it makes to the line it receives.
    /// </summary>
    private readonly Action<OrderExtra, OrderItem> _apply;
    /// <summary>
    /// The incoming line, left untouched. Synchronize copies it again when a catalog source is
    /// selected but its code has no entry in _catalog.
    /// </summary>
    private readonly OrderExtra? _original;
    private OrderExtra _line;
    /// <summary>
    /// While set, Synchronize returns at once. Property writes made inside Synchronize or the
    /// constructor therefore cannot trigger it again.
    /// </summary>
    private bool _synchronizing;

    public OrderExtraEditorViewModel(
        Loc loc, OrderExtra? line, OrderItem? owner, IReadOnlyList<OrderItem> items, IReadOnlyList<Extra> catalog,
        Action<OrderExtra, OrderItem> apply, Currency currency)
        : base(loc, line is null)
    {
        CurrencyText = currency.ToString();
        _items = items;
        _catalog = catalog;
        _apply = apply;
        _original = line;

        // The free-entry option with a null value comes first. Archived catalog entries are hidden
        // unless their code matches the edited line, so an existing line can still show its
        // archived source.
        Sources = [new Option<string>(null, Loc[Keys.ExtraCustom]),
        .. catalog.Where(d => !d.IsArchived || ConstructionCatalog.SameCode(d.Code, line?.Code))
            .Select(d => new Option<string>(d.Code, $"{d.Code}. {d.Name}"))];
        Owners = [new Option<int?>(null, Loc[Keys.ExtraGlobal]),
        .. items.Select(d => new Option<int?>(d.Id, $"{d.Position}. {d.Name}"))];
        Units = Loc.EnumOptions<ExtraUnit>();

        _line = line is null
            ? new OrderExtra { Name = Name }
            : line.Copy();

        // All fields are assigned under the guard, and then Synchronize runs exactly once with the
        // complete state.
        _synchronizing = true;
        Name = _line.Name;
        SelectedSource = line is null
            ? Sources[0]
            : Sources.First(d => line.IsFree ? d.Value is null : ConstructionCatalog.SameCode(d.Value, line.Code));
        // Without an owning position the line belongs to the whole order, the leading option.
        SelectedOwner = Owners.First(d => d.Value == owner?.Id);
        SelectedUnit = Units.First(d => d.Value == _line.Unit);
        IsQuantityManual = line?.IsQuantityManual == true;
        Quantity = DecimalParser.Format(line?.Quantity ?? 1m);
        IsPriceManual = line?.IsPriceManual == true;
        // When the line has no stored price, the field starts from the rounded unit cost, or zero
        // when there is no cost.
        Price = DecimalParser.Format(line?.UnitPrice ?? PriceRounding.Round(_line.UnitCost ?? 0m));
        _synchronizing = false;
        Synchronize();
    }

    public IReadOnlyList<Option<string>> Sources { get; }
    public IReadOnlyList<Option<int?>> Owners { get; }
    public IReadOnlyList<Option<ExtraUnit>> Units { get; }
    public string CurrencyText { get; }

    [ObservableProperty]
    public partial Option<string> SelectedSource { get; set; }

    [ObservableProperty]
    public partial Option<int?> SelectedOwner { get; set; }

    [ObservableProperty]
    public partial string Name { get; set; } = string.Empty;

    [ObservableProperty]
    public partial Option<ExtraUnit> SelectedUnit { get; set; }

    [ObservableProperty]
    public partial bool IsQuantityManual { get; set; }

    [ObservableProperty]
    public partial string Quantity { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool IsPriceManual { get; set; }

    [ObservableProperty]
    public partial string Price { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string Cost { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string AutoText { get; private set; } = string.Empty;

    public bool IsFree => SelectedSource.Value is null;
    public bool IsFromCatalog => !IsFree;
    /// <summary>
    /// Free lines are always editable. Catalog lines are editable only after the matching manual
    /// flag is switched on.
    /// </summary>
    public bool CanEditQuantity => IsFree || IsQuantityManual;
    public bool CanEditPrice => IsFree || IsPriceManual;

    public OrderItem? Owner => _items.FirstOrDefault(d => d.Id == SelectedOwner.Value);

    protected override string AddTitleKey => Keys.ExtraNew;
    protected override string EditTitleKey => Keys.ExtraEdit;

    /// <summary>Проверенная строка для применения; исходную строку не меняет.</summary>
    public OrderExtra CreateLine()
    {
        // Starting from a copy of _line keeps the catalog fields. A free line then overrides its
        // name, unit and cost and clears the quantity rule.
        var result = new OrderExtra();
        result.CopyFrom(_line);
        if (IsFree)
        {
            result.Name = Name.Trim();
            result.Unit = SelectedUnit.Value;
            result.QuantityRule = ExtraQuantityRule.None;
            result.UnitCost = Amount(Cost);
        }
        // The manual flags are stored as CanEdit, so a free line is saved with both flags true.
        // Quantity text that fails to parse is saved as 0, and price text that fails to parse is
        // saved as null.
        result.IsQuantityManual = CanEditQuantity;
        result.Quantity = CanEditQuantity
            ? OrderExtraPricer.RoundQuantity(Amount(Quantity) ?? 0m)
            : _line.Quantity;
        result.IsPriceManual = CanEditPrice;
        result.UnitPrice = CanEditPrice ? Amount(Price) : _line.UnitPrice;
        return result;
    }

    protected override void Validate(ErrorCollector errors)
    {
        if (IsFree)
        {
            // These checks mirror CreateLine: only the text fields that it will parse are
            // validated.
            errors.Required(nameof(Name), Name, 200);
            errors.Number(nameof(Cost), Cost, 0m, 1_000_000m, false, false);
        }
        if (CanEditQuantity)
            errors.Number(nameof(Quantity), Quantity, 0m, 1_000_000m);
        if (CanEditPrice)
            errors.Number(nameof(Price), Price, 0m, 1_000_000m);
    }

    private void Synchronize()
    {
        if (_synchronizing) return;
        _synchronizing = true;
        var source = _catalog.FirstOrDefault(d => ConstructionCatalog.SameCode(d.Code, SelectedSource.Value));
        // There are three cases: a known catalog code gives a fresh line built from that entry, a
        // catalog code with no entry reuses the original, and a free source starts an empty line
        // that keeps the typed name.
        _line = source is not null ? OrderExtra.Of(source)
            : IsFromCatalog && _original is not null ? _original.Copy()
            : new OrderExtra { Name = Name };
        if (IsFromCatalog)
        {
            _apply(_line, Owner!);
            Name = _line.Name;
            SelectedUnit = Units.First(d => d.Value == _line.Unit);
            // A missing cost, quantity or price is shown as a formatted zero. Fields the user set
            // manually keep their typed text.
            Cost = _line.UnitCost is { } cost ? DecimalParser.Format(cost) : DecimalParser.Format(0m);
            if (!IsQuantityManual) Quantity = _line.Quantity is { } quantity ? DecimalParser.Format(quantity) : DecimalParser.Format(0m);
            if (!IsPriceManual) Price = _line.UnitPrice is { } price ? DecimalParser.Format(price) : DecimalParser.Format(0m);
            // Null entries are dropped. For example, a line with no catalog price and no manual
            // price shows only the rule text, the zero-price note and, when markup applies, the
            // markup note.
            var text = new[]
            {
                Loc.Format(Keys.ExtraRule, Loc.EnumText(_line.QuantityRule)),
                _line.AutoQuantity is null ? Loc[Keys.ExtraZeroQuantity] : null,
                _line.CatalogPrice is null ? Loc[Keys.ExtraZeroPrice] : null,
                IsPriceManual ? Loc[Keys.ExtraManualPrice]
                    : _line.AppliesMarkup ? Loc[Keys.ExtraMarkup] : null,
            };
            AutoText = string.Join(Keys.ListSeparator, text.OfType<string>());
        }
        else
        {
            AutoText = Loc[Keys.ExtraManualPrice];
            // Zero cost and zero price are blanked for free entry, and a quantity of "0" or an
            // empty quantity is replaced by the localized default.
            Cost = Cost == DecimalParser.Format(0m) ? string.Empty : Cost;
            Quantity = Quantity is "0" or "" ? Loc[Keys.ExtraDefaultQuantity] : Quantity;
            Price = Price == DecimalParser.Format(0m) ? string.Empty : Price;
        }
        _synchronizing = false;
        // Raised after the guard is cleared, because both values depend on the source and the
        // manual flags that may have just changed.
        OnPropertyChanged(nameof(CanEditQuantity));
        OnPropertyChanged(nameof(CanEditPrice));
    }

    private static decimal? Amount(string? value) =>
        DecimalParser.TryParse(value, out var result) ? result : null;

    partial void OnSelectedSourceChanged(Option<string> value)
    {
        OnPropertyChanged(nameof(IsFree));
        OnPropertyChanged(nameof(IsFromCatalog));
        // The manual flags are reset only when the user changes the source. During construction
        // they keep the values loaded from the line.
        if (!_synchronizing)
        {
            IsQuantityManual = false;
            IsPriceManual = false;
        }
        Synchronize();
    }

    partial void OnSelectedOwnerChanged(Option<int?> value) => Synchronize();
    partial void OnIsQuantityManualChanged(bool value) => Synchronize();
    partial void OnIsPriceManualChanged(bool value) => Synchronize();
}
