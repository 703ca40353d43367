/*
 * Edits a profile through text and option properties that the constructor fills from an existing
 * or blank profile and that ApplyTo writes back. Validate checks those properties before ApplyTo,
 * whose null-forgiving reads rely on the checks passing. Per-colour prices are kept as rows in
 * ColorPrices. The AddColorPrice and RemoveColorPrice commands change those rows, and ApplyTo
 * merges them into the profile's own list.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Pricing;

namespace RalraRa.App.ViewModels.Catalog;


/// <summary>Редактор профиля: поля, группа цен по цветам (строки коллекции) и добавление цвета.</summary>
public sealed partial class ProfileEditorViewModel : EditorViewModel
{
    /// <summary>
    /// Called with the selected system id and the trimmed code, so a code only has to be unique
    /// within its system.
    /// </summary>
    private readonly Func<int, string, bool> codeTaken;
    private readonly IReadOnlyList<Color> colorSource;

    public ProfileEditorViewModel(Loc loc, Profile? existing, IEnumerable<ProfileSystem> systems,
        IEnumerable<Reinforcement> reinforcements, IEnumerable<Color> colors, Func<int, string, bool> codeTaken)
        : base(loc, existing is null)
    {
        // A new profile starts from a blank one, so add and edit share one path.
        var p = existing ?? new Profile();
        this.codeTaken = codeTaken;
        // Keeps every colour, archived ones too, so ColorText can still label an existing row
        // whose colour has since been archived.
        colorSource = colors.ToList();
        Systems = systems.Select(s => new Option<int>(s.Id, s.Code + Keys.Dash + s.Name)).ToList();
        Roles = loc.EnumOptions<ProfileRole>();
        Currencies = loc.EnumOptions<Currency>();
        PriceUnits = loc.EnumOptions<PriceUnit>();
        // The first option, with a null value, stands for no reinforcement. Archived
        // reinforcements are hidden unless this profile already uses one, so the current choice
        // still shows.
        Reinforcements = new[] { new Option<int?>(null, Keys.Dash) }
            .Concat(reinforcements.Where(r => !r.IsArchived || r.Id == p.ReinforcementId)
                .Select(r => new Option<int?>(r.Id, r.Code + Keys.Dash + r.Name)))
            .ToList();
        // Only active colours can be picked for new rows, unlike colorSource.
        Colors = colorSource.Where(c => !c.IsArchived).Select(c => new Option<int>(c.Id, c.Code + Keys.Dash + c.Name)).ToList();
        ColorPrices = new ObservableCollection<ColorPriceRow>(p.ColorPrices.Select(c => new ColorPriceRow(c.ColorId, ColorText(c.ColorId), c.Price)));

        // A new profile starts on the first system; Validate and ApplyTo read the system.
        SelectedSystem = Systems.FirstOrDefault(s => s.Value == p.ProfileSystemId) ?? Systems.FirstOrDefault();
        Code = p.Code;
        Name = p.Name;
        SelectedRole = Roles.FirstOrDefault(o => o.Value == p.Role);
        FaceWidthMm = p.FaceWidthMm.ToString(Loc.Culture);
        DepthMm = p.DepthMm.ToString(Loc.Culture);
        // A profile without a track count shows an empty box, which ApplyTo later turns back into
        // null.
        TrackCount = p.TrackCount?.ToString() ?? "";
        WeightKgPerM = p.WeightKgPerM.ToString(Loc.Culture);
        Price = p.Price.Amount.ToString(Loc.Culture);
        SelectedCurrency = Currencies.FirstOrDefault(o => o.Value == p.Price.Currency);
        SelectedPriceUnit = PriceUnits.FirstOrDefault(o => o.Value == p.PriceUnit);
        SelectedReinforcement = Reinforcements.FirstOrDefault(o => o.Value == p.ReinforcementId);
        // Prefills the new colour price with the base price and currency, so a colour that costs
        // the same needs only a colour choice.
        NewColorPrice = p.Price.Amount.ToString(Loc.Culture);
        NewColorCurrency = SelectedCurrency;
        // Called only after every property has its starting value.
        EndInitialization();
    }

    public IReadOnlyList<Option<int>> Systems { get; }
    public IReadOnlyList<Option<ProfileRole>> Roles { get; }
    public IReadOnlyList<Option<Currency>> Currencies { get; }
    public IReadOnlyList<Option<PriceUnit>> PriceUnits { get; }
    public IReadOnlyList<Option<int?>> Reinforcements { get; }
    public IReadOnlyList<Option<int>> Colors { get; }
    public ObservableCollection<ColorPriceRow> ColorPrices { get; }

    [ObservableProperty] private Option<int>? selectedSystem;
    [ObservableProperty] private string code = "";
    [ObservableProperty] private string name = "";
    [ObservableProperty] private Option<ProfileRole>? selectedRole;
    [ObservableProperty] private string faceWidthMm = "";
    [ObservableProperty] private string depthMm = "";
    [ObservableProperty] private string trackCount = "";
    [ObservableProperty] private string weightKgPerM = "";
    [ObservableProperty] private string price = "";
    [ObservableProperty] private Option<Currency>? selectedCurrency;
    [ObservableProperty] private Option<PriceUnit>? selectedPriceUnit;
    [ObservableProperty] private Option<int?>? selectedReinforcement;

    // Добавляемый цвет с ценой — компактный блок «присоединить к коллекции».
    [ObservableProperty] private Option<int>? newColor;
    [ObservableProperty] private string newColorPrice = "";
    [ObservableProperty] private Option<Currency>? newColorCurrency;
    [ObservableProperty] private string colorPriceError = "";

    protected override string AddTitleKey => "Editor_Profile_Add";
    protected override string EditTitleKey => "Editor_Profile_Edit";

    public void ApplyTo(Profile p)
    {
        p.ProfileSystemId = SelectedSystem!.Value;
        p.Code = Code.Trim();
        p.Name = Name.Trim();
        p.Role = SelectedRole!.Value;
        p.FaceWidthMm = ReinforcementEditorViewModel.ParseOrZero(FaceWidthMm);
        p.DepthMm = ReinforcementEditorViewModel.ParseOrZero(DepthMm);
        // A track count is stored only for frames. Any other role, or an empty box, stores null.
        // The cast drops decimals, but Validate has already rejected values like 2.5.
        p.TrackCount = SelectedRole!.Value == ProfileRole.Frame && !string.IsNullOrWhiteSpace(TrackCount)
            ? (int)ReinforcementEditorViewModel.ParseOrZero(TrackCount) : null;
        p.WeightKgPerM = ReinforcementEditorViewModel.ParseOrZero(WeightKgPerM);
        p.Price = new Money(ReinforcementEditorViewModel.ParseOrZero(Price), SelectedCurrency!.Value);
        p.PriceUnit = SelectedPriceUnit!.Value;
        p.ReinforcementId = SelectedReinforcement!.Value;

        // ToDictionary would throw on a repeated colour. AddColorPrice keeps one row per colour,
        // so this cannot happen.
        var edited = ColorPrices.ToDictionary(c => c.ColorId);
        // Merges by colour id. If the profile has colours {1, 2} and the rows hold {2, 3}, colour
        // 1 is removed, colour 2 gets the new price on its existing object, and colour 3 is added.
        p.ColorPrices.RemoveAll(c => !edited.ContainsKey(c.ColorId));
        foreach (var row in edited.Values)
        {
            var existing = p.ColorPrices.FirstOrDefault(c => c.ColorId == row.ColorId);
            if (existing is null) p.ColorPrices.Add(new ProfileColorPrice { ColorId = row.ColorId, Price = row.Price });
            else existing.Price = row.Price;
        }
    }

    protected override void Validate(ErrorCollector errors)
    {
        var code = errors.Required(nameof(Code), Code, CatalogLimits.CodeMaxLength);
        // The code is checked against others in the system only when Required returned a value, so
        // an empty or too-long code gets one error, not two.
        if (code is not null && codeTaken(SelectedSystem!.Value, code)) errors.Add(nameof(Code), Keys.ExistsInSystem);
        errors.Required(nameof(Name), Name, CatalogLimits.NameMaxLength);
        errors.Number(nameof(FaceWidthMm), FaceWidthMm, 0, CatalogLimits.MaxDimensionMm);
        errors.Number(nameof(DepthMm), DepthMm, 0, CatalogLimits.MaxDimensionMm);
        var track = errors.Number(nameof(TrackCount), TrackCount, 1, CatalogLimits.MaxTrackCount, false, false);
        // The range check alone accepts fractions, so 2.5 passes the range and gets the
        // whole-number error here.
        if (track is decimal tc && tc != Math.Truncate(tc)) errors.Add(nameof(TrackCount), Keys.MustBeInteger);
        var weight = errors.Number(nameof(WeightKgPerM), WeightKgPerM, 0, 100, false, false);
        errors.Number(nameof(Price), Price, 0, CatalogLimits.MaxPrice, required: true);
        // A per-kg price needs a positive weight. An empty weight counts as 0 and fails. The check
        // is skipped when the weight already has an error, so a bad value is reported once.
        if (SelectedPriceUnit!.Value == PriceUnit.PerKg && !errors.Has(nameof(WeightKgPerM)) && (weight ?? 0) <= 0)
            errors.Add(nameof(WeightKgPerM), Keys.WeightRequired);
    }

    [RelayCommand]
    private void AddColorPrice()
    {
        if (NewColor is null)
        {
            ColorPriceError = Loc[Keys.ChooseColorForPrice];
            return;
        }
        if (!DecimalParser.TryParse(NewColorPrice, out decimal amount) || amount < 0 || amount > CatalogLimits.MaxPrice)
        {
            ColorPriceError = Loc[Keys.InvalidPriceError];
            return;
        }
        // The row uses the chosen currency, which may differ from the profile's base currency.
        var row = new ColorPriceRow(NewColor.Value, ColorText(NewColor.Value), new Money(amount, NewColorCurrency!.Value));
        var existing = ColorPrices.FirstOrDefault(c => c.ColorId == row.ColorId);
        if (existing is null) ColorPrices.Add(row);
        else ColorPrices[ColorPrices.IndexOf(existing)] = row;
        // The colour and price are cleared after a successful add, but the currency stays for the
        // next entry.
        ColorPriceError = string.Empty;
        NewColor = null;
        NewColorPrice = string.Empty;
    }

    [RelayCommand]
    private void RemoveColorPrice(ColorPriceRow? row)
    {
        // A null row, as the command may pass when nothing is bound, does nothing.
        if (row is not null) ColorPrices.Remove(row);
    }

    private string ColorText(int id)
    {
        var c = colorSource.FirstOrDefault(c => c.Id == id);
        // Falls back to the bare id when the colour is not in colorSource, so a row always has a
        // label.
        return c is null ? id.ToString(Loc.Culture) : c.Code + Keys.Dash + c.Name;
    }
}
