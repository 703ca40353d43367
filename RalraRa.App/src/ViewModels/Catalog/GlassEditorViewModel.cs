using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Pricing;

namespace RalraRa.App.ViewModels.Catalog;

/// <summary>Create/edit VM for a <see cref="Glass"/>.</summary>
public sealed partial class GlassEditorViewModel : EditorViewModel
{
    /// <summary>
    /// Codes of other glasses; in edit mode the set must exclude this glass's own code or saving
    /// unchanged fails.
    /// </summary>
    private readonly IReadOnlySet<string> _takenCodes;

    /// <summary>Build from the localizer; codes already taken and a null <paramref name="existing"/> glass for create mode.</summary>
    public GlassEditorViewModel(Loc loc, Glass? existing, IReadOnlySet<string> takenCodes) : base(loc, existing is null)
    {
        _takenCodes = takenCodes;
        Currencies = loc.EnumOptions<Currency>();
        // Create mode starts from a blank glass priced at zero roubles, so the currency picker has
        // a row to select.
        Glass src = existing ?? new Glass { PricePerM2 = Money.Zero(Currency.GEL) };
        Code = src.Code;
        Name = src.Name;
        Formula = src.Formula ?? string.Empty;
        ThicknessMm = ReinforcementEditorViewModel.FormatOrBlank(src.ThicknessMm, existing);
        PricePerM2 = ReinforcementEditorViewModel.FormatOrBlank(src.PricePerM2.Amount, existing);
        // First throws if the currency or billing mode has no option row; EnumOptions is expected
        // to list every member.
        SelectedCurrency = Currencies.First(o => o.Value == src.PricePerM2.Currency);
        MinBillableAreaM2 = DecimalParser.Format(src.MinBillableAreaM2);
        ShapedBillings = loc.EnumOptions<ShapedGlassBilling>();
        SelectedShapedBilling = ShapedBillings.First(o => o.Value == src.ShapedBilling);
        ShapedSurchargePercent = DecimalParser.Format(src.ShapedSurchargePercent);
        // Called last so the assignments above are treated as initial values rather than user
        // edits.
        EndInitialization();
    }

    [ObservableProperty]
    private string code = string.Empty;
    [ObservableProperty]
    private string name = string.Empty;

    /// <summary>Drafting formula, e.g. "5R-4-5R" — thickness is its total.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FormulaHint), nameof(HasFormulaHint))]
    private string formula = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FormulaHint), nameof(HasFormulaHint))]
    private string thicknessMm = string.Empty;

    /// <summary>
    /// When the formula yields a total and <see cref="ThicknessMm"/> does not match it,
    /// a note giving the formula's total; otherwise empty.
    /// </summary>
    public string FormulaHint =>
        GlassFormula.ThicknessOf(Formula) is { } total
            && !(DecimalParser.TryParse(ThicknessMm, out var entered) && entered == total)
            ? Loc.Format("Editor_Glass_FormulaThickness", DecimalParser.Format(total))
            : string.Empty;
    /// <summary>
    /// Follows FormulaHint, so both are raised whenever Formula or ThicknessMm changes.
    /// </summary>
    public bool HasFormulaHint => FormulaHint.Length > 0;
    [ObservableProperty]
    private string pricePerM2 = string.Empty;
    [ObservableProperty]
    private Option<Currency> selectedCurrency = null!;
    [ObservableProperty]
    private string minBillableAreaM2 = string.Empty;

    public IReadOnlyList<Option<Currency>> Currencies { get; }
    protected override string AddTitleKey => "Editor_Glass_Add";
    protected override string EditTitleKey => "Editor_Glass_Edit";

    /// <summary>Picker rows for "how shaped glass is billed" — every <see cref="ShapedGlassBilling"/> member.</summary>
    public IReadOnlyList<Option<ShapedGlassBilling>> ShapedBillings { get; }
    [ObservableProperty]
    private Option<ShapedGlassBilling> selectedShapedBilling = null!;
    [ObservableProperty]
    private string shapedSurchargePercent = string.Empty;

    /// <summary>Write the validated fields onto <paramref name="g"/>.</summary>
    public void ApplyTo(Glass g)
    {
        g.Code = Code.Trim();
        g.Name = Name.Trim();
        // A blank formula is stored as null, not as an empty string.
        g.Formula = string.IsNullOrWhiteSpace(Formula) ? null : Formula.Trim();
        // Parsing assumes Validate has passed; ApplyTo adds no checks of its own.
        g.ThicknessMm = ReinforcementEditorViewModel.ParseOrZero(ThicknessMm);
        g.PricePerM2 = new Money(ReinforcementEditorViewModel.ParseOrZero(PricePerM2), SelectedCurrency.Value);
        g.MinBillableAreaM2 = ReinforcementEditorViewModel.ParseOrZero(MinBillableAreaM2);
        g.ShapedBilling = SelectedShapedBilling.Value;
        g.ShapedSurchargePercent = ReinforcementEditorViewModel.ParseOrZero(ShapedSurchargePercent);
    }

    protected override void Validate(ErrorCollector errors)
    {
        var code = errors.Required(nameof(Code), Code, CatalogLimits.CodeMaxLength);
        // Only a code that passed the required and length checks is looked up among the taken
        // codes.
        if (code is not null && _takenCodes.Contains(code))
            errors.Add(nameof(Code), "Validation_CodeTaken");
        errors.Required(nameof(Name), Name, CatalogLimits.NameMaxLength);
        errors.MaxLength(nameof(Formula), Formula, 100);
        // Thickness is the only number with both flags set, unlike price, area and surcharge; each
        // range is inclusive of zero only as those flags allow.
        errors.Number(nameof(ThicknessMm), ThicknessMm, 0m, 200m, true, true);
        errors.Number(nameof(PricePerM2), PricePerM2, 0m, CatalogLimits.MaxPrice, false, true);
        errors.Number(nameof(MinBillableAreaM2), MinBillableAreaM2, 0m, 10m, false, true);
        errors.Number(nameof(ShapedSurchargePercent), ShapedSurchargePercent, 0m, 500m, false, true);
    }

    /// <summary>
    /// When the new formula yields a total, copies it into <see cref="ThicknessMm"/> if the
    /// field is blank or still equals the previous formula's total.
    /// </summary>
    partial void OnFormulaChanged(string oldValue, string newValue)
    {
        // Read the old total before returning, since an unparseable new formula leaves the
        // thickness untouched.
        var oldTotal = GlassFormula.ThicknessOf(oldValue);
        if (GlassFormula.ThicknessOf(newValue) is not { } total) return;

        // Overwrite only a blank field or one still equal to the old formula's total; e.g. old
        // "4-16-4" gives 24, field "24", new "5-16-5" gives 26, so the field becomes "26", but a
        // typed "25" is kept.
        if (!string.IsNullOrWhiteSpace(ThicknessMm)
            && (oldTotal is null || !DecimalParser.TryParse(ThicknessMm, out var entered) || entered != oldTotal))
        {
            return; // the user's own number — naming the total must not clobber it
        }

        ThicknessMm = DecimalParser.Format(total);
    }
}
