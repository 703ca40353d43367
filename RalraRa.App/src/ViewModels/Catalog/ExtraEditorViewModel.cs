/*
 * Edits one Extra through bindable text and option fields. The constructor copies either the given
 * Extra or a new default one into those fields. Validate checks the code against takenCodes and
 * checks the numeric text. ApplyTo then trims and parses the fields back onto an Extra. The list
 * of quantity rules is rebuilt from the selected unit, so the unit and the rule must stay
 * consistent whenever the unit changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Pricing;

namespace RalraRa.App.ViewModels.Catalog
{

    /// <summary>Диалог «Дополнительный параметр».</summary>
    public sealed partial class ExtraEditorViewModel : EditorViewModel
    {
        /// <summary>
        /// Codes already used by other extras; Validate rejects a code that appears here.
        /// </summary>
        private readonly IReadOnlySet<string> takenCodes;
        public IReadOnlyList<Option<Currency>> Currencies { get; }
        public IReadOnlyList<Option<ExtraUnit>> Units { get; }
        [ObservableProperty] private IReadOnlyList<Option<ExtraQuantityRule>> quantityRules;
        [ObservableProperty] private string code;
        [ObservableProperty] private string name;
        [ObservableProperty] private Option<ExtraUnit> selectedUnit;
        [ObservableProperty] private Option<ExtraQuantityRule> selectedQuantityRule;
        [ObservableProperty] private string cost;
        [ObservableProperty] private string price;
        [ObservableProperty] private Option<Currency> selectedCurrency;
        [ObservableProperty] private bool appliesMarkup;
        public ExtraEditorViewModel(Loc loc, Extra existing, IReadOnlySet<string> takenCodes) : base(loc, existing is null)
        {
            this.takenCodes = takenCodes;
            Currencies = loc.EnumOptions<Currency>();
            Units = loc.EnumOptions<ExtraUnit>();

            var e = existing ?? new Extra();
            Code = e.Code;
            Name = e.Name;
            // A null Cost is shown as an empty box so that it stays distinct from zero.
            Cost = e.Cost is { } d ? DecimalParser.Format(d) : string.Empty;
            Price = ReinforcementEditorViewModel.FormatOrBlank(e.Price, existing);
            SelectedCurrency = Currencies.First(c => c.Value == e.Currency);
            AppliesMarkup = e.AppliesMarkup;
            QuantityRules = RulesFor(e.Unit);
            // Setting the unit runs OnSelectedUnitChanged while no rule is selected yet, so it
            // falls back to the first rule; the next line must come after this one to restore the
            // stored rule.
            SelectedUnit = Units.First(u => u.Value == e.Unit);
            // If the stored rule is not allowed for this unit, the first allowed rule is used
            // instead.
            SelectedQuantityRule = QuantityRules.FirstOrDefault(r => r.Value == e.QuantityRule) ?? QuantityRules[0];
            EndInitialization();
        }
        /// <summary>Единица и правило меняются вместе: список правил зависит от единицы.</summary>
        partial void OnSelectedUnitChanged(Option<ExtraUnit> value)
        {
            // The current rule is kept when the new unit still allows it, for example when
            // switching between units that share that rule; otherwise the first rule in the new
            // list is chosen.
            var previous = SelectedQuantityRule?.Value;
            QuantityRules = RulesFor(value.Value);
            SelectedQuantityRule = QuantityRules.FirstOrDefault(r => r.Value == previous) ?? QuantityRules[0];
        }
        protected override string AddTitleKey => Keys.ExtraTitleAdd;
        protected override string EditTitleKey => Keys.ExtraTitleEdit;
        public void ApplyTo(Extra e)
        {
            e.Code = Code.Trim();
            e.Name = Name.Trim();
            e.Unit = SelectedUnit.Value;
            // With no rule selected, the enum's default value is written.
            e.QuantityRule = SelectedQuantityRule?.Value ?? default;
            // Blank cost is written as null rather than zero, which matches how the constructor
            // displays a null cost.
            e.Cost = string.IsNullOrWhiteSpace(Cost) ? null : ReinforcementEditorViewModel.ParseOrZero(Cost);
            e.Price = ReinforcementEditorViewModel.ParseOrZero(Price);
            e.Currency = SelectedCurrency.Value;
            e.AppliesMarkup = AppliesMarkup;
        }
        protected override void Validate(ErrorCollector errors)
        {
            // The duplicate check runs only when Required yields a value.
            if (errors.Required(nameof(Code), Code, CatalogLimits.CodeMaxLength) is { } c && takenCodes.Contains(c))
                errors.Add(nameof(Code), Keys.ValidationCodeExists);
            errors.Required(nameof(Name), Name, CatalogLimits.NameMaxLength);
            // Cost and Price share the range from 0 to MaxPrice and differ only in the last flag.
            errors.Number(nameof(Cost), Cost, 0, CatalogLimits.MaxPrice, false, false);
            errors.Number(nameof(Price), Price, 0, CatalogLimits.MaxPrice, false, true);
        }
        /// <summary>Правила, допустимые для единицы, с подписями для выбора.</summary>
        private List<Option<ExtraQuantityRule>> RulesFor(ExtraUnit unit) =>
            Extra.RulesFor(unit).Select(Rule).ToList();
        /// <summary>
        /// The label is the localized text of the enum value.
        /// </summary>
        private Option<ExtraQuantityRule> Rule(ExtraQuantityRule v) => new(v, Loc.EnumText(v));
    }
}
