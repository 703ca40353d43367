/*
 * Catalog tab and editor for reinforcements. The tab loads reinforcements sorted by code and
 * filters them by code or name. It refuses to delete one that profiles still use and reports
 * end-deduction edits as change messages. It opens the editor with the codes already taken and
 * hands over the editor's ApplyTo to write the edited values back. The editor keeps every numeric
 * field as text, checks it in Validate and parses it only in ApplyTo.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;
using RalraRa.Core.Cutting;
using RalraRa.Core.Pricing;
using RalraRa.Data;
using static Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions;

namespace RalraRa.App.ViewModels.Catalog;


/// <summary>Armatūros katalogas.</summary>
public sealed class ReinforcementsTabViewModel(CatalogServices services)
    : MaterialTabViewModel<Reinforcement>(services, MaterialKind.Reinforcement)
{
    public override string TitleKey => Keys.Reinforcements;

    /// <summary>
    /// AsNoTracking returns entities the context does not track, so edits to them are not saved
    /// through this query's context.
    /// </summary>
    protected override Task<List<Reinforcement>> QueryAsync(RalraRaDbContext db) =>
        db.Reinforcements.AsNoTracking().OrderBy(x => x.Code).ToListAsync();

    protected override bool Matches(Reinforcement item, string search) =>
        Contains(item.Code, search) || Contains(item.Name, search);

    protected override async Task DeleteItemAsync(object item)
    {
        var r = (Reinforcement)item;
        // Deletion is blocked while any profile is reinforced with this item. The user is told
        // which profiles use it, and the base delete is never reached.
        var profiles = await Usage.FindReinforcedProfilesAsync(r.Id);
        if (profiles.Count > 0)
        {
            Services.Dialogs.ShowInfo(Loc.Format(
                Keys.ReinforcementUsedInProfiles,
                DisplayName(r), string.Join(", ", profiles)));
            return;
        }

        await base.DeleteItemAsync(item);
    }

    /// <summary>
    /// Only a change of end deduction produces a message, for example 10 → 15 gives one line. Edits
    /// to other fields yield nothing here.
    /// </summary>
    protected override IEnumerable<string> Changes(Reinforcement existing, Reinforcement edited)
    {
        if (existing.EndDeductionMm != edited.EndDeductionMm)
            yield return Loc.Format(Keys.ReinforcementEndDeductionChange,
                DecimalParser.Format(existing.EndDeductionMm), DecimalParser.Format(edited.EndDeductionMm));
    }

    protected override Task OpenEditorAsync(Reinforcement? existing)
    {
        var editor = new ReinforcementEditorViewModel(Loc, existing, TakenCodes(existing));
        return EditMaterialAsync(editor, existing, editor.ApplyTo);
    }
}

/// <summary>Armatūros redaktorius.</summary>
public sealed partial class ReinforcementEditorViewModel : EditorViewModel
{
    /// <summary>
    /// Codes the edited item must not reuse. A code in this set fails validation as not unique.
    /// </summary>
    private readonly IReadOnlySet<string> _takenCodes;

    public ReinforcementEditorViewModel(Loc loc, Reinforcement? existing, IReadOnlySet<string> takenCodes)
        : base(loc, existing is null)
    {
        _takenCodes = takenCodes;
        Currencies = loc.EnumOptions<Currency>();
        PriceUnits = loc.EnumOptions<PriceUnit>();

        // A new item starts with a zero EUR price, so the currency picker defaults to EUR.
        // FormatOrBlank shows its zero numbers as empty fields.
        var source = existing ?? new Reinforcement { Price = Money.Zero(Currency.EUR) };
        Code = source.Code;
        Name = source.Name;
        ThicknessMm = FormatOrBlank(source.ThicknessMm, existing);
        WeightKgPerM = FormatOrBlank(source.WeightKgPerM, existing);
        Price = FormatOrBlank(source.Price.Amount, existing);
        // First throws if the option list lacks the item's currency or price unit.
        SelectedCurrency = Currencies.First(o => o.Value == source.Price.Currency);
        SelectedPriceUnit = PriceUnits.First(o => o.Value == source.PriceUnit);
        // End deduction uses Format directly, so a new item shows its default value instead of a
        // blank.
        EndDeductionMm = DecimalParser.Format(source.EndDeductionMm);
        StockBarLengthsText = source.StockBarLengths;

        EndInitialization();
    }

    public IReadOnlyList<Option<Currency>> Currencies { get; }
    public IReadOnlyList<Option<PriceUnit>> PriceUnits { get; }

    [ObservableProperty] private string _code = "";
    [ObservableProperty] private string _name = "";
    [ObservableProperty] private string _thicknessMm = "";
    [ObservableProperty] private string _weightKgPerM = "";
    [ObservableProperty] private string _price = "";
    [ObservableProperty] private Option<Currency> _selectedCurrency = null!;
    [ObservableProperty] private Option<PriceUnit> _selectedPriceUnit = null!;
    [ObservableProperty] private string _endDeductionMm = "";
    [ObservableProperty] private string _stockBarLengthsText = "";

    protected override string AddTitleKey => Keys.NewReinforcement;
    protected override string EditTitleKey => Keys.ReinforcementEdit;

    public void ApplyTo(Reinforcement r)
    {
        r.Code = Code.Trim();
        r.Name = Name.Trim();
        // Text that does not parse is stored as 0.
        r.ThicknessMm = ParseOrZero(ThicknessMm);
        r.WeightKgPerM = ParseOrZero(WeightKgPerM);
        r.Price = new Money(ParseOrZero(Price), SelectedCurrency.Value);
        r.PriceUnit = SelectedPriceUnit.Value;
        r.EndDeductionMm = ParseOrZero(EndDeductionMm);
        r.StockBarLengths = StockLengths.Normalize(StockBarLengthsText);
    }

    protected override void Validate(ErrorCollector errors)
    {
        var code = errors.Required(nameof(Code), Code, CatalogLimits.CodeMaxLength);
        // Required returns null when the code fails its check, so uniqueness is tested only for a
        // code that passed.
        if (code is not null && _takenCodes.Contains(code))
            errors.Add(nameof(Code), Keys.CodeMustBeUnique);

        errors.Required(nameof(Name), Name, CatalogLimits.NameMaxLength);
        errors.Number(nameof(ThicknessMm), ThicknessMm, 0, 20);

        var weight = errors.Number(nameof(WeightKgPerM), WeightKgPerM, 0, 100);
        errors.Number(nameof(Price), Price, 0, CatalogLimits.MaxPrice);
        errors.Number(nameof(EndDeductionMm), EndDeductionMm, 0, 500);

        var stockError = StockLengths.Validate(StockBarLengthsText, nameof(StockBarLengthsText));
        if (stockError is not null) errors.Add(nameof(StockBarLengthsText), stockError);

        // The pattern does not match when Number yields no value. It fires only for a parsed
        // weight of zero or less, so a per-kilogram price needs a positive weight.
        if (SelectedPriceUnit.Value == PriceUnit.PerKg && weight is <= 0)
        {
            errors.Add(nameof(WeightKgPerM), Keys.WeightRequiredForPerKg);
        }
    }

    /// <summary>
    /// The field is blank only for a new item whose value is 0. An existing item with 0 still shows
    /// the formatted zero.
    /// </summary>
    internal static string FormatOrBlank(decimal value, object? existing) =>
        existing is null && value == 0 ? "" : DecimalParser.Format(value);

    /// <summary>
    /// Unparsable or empty text becomes 0, for example "" gives 0.
    /// </summary>
    internal static decimal ParseOrZero(string text) =>
        DecimalParser.TryParse(text, out var value) ? value : 0;
}
