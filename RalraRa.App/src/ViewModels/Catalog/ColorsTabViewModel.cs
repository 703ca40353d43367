/*
 * Supplies the catalog tab that lists colours and the editor used to add or change one. The tab
 * loads colours untracked and sorted by code, and filters them on code or name. It reports
 * colour-price usage as extra uses. It opens an editor seeded with the set of codes already taken.
 * EditMaterialAsync then receives the editor's ApplyTo, which copies the trimmed and normalized
 * field values onto a Color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;
using RalraRa.Data;
using RalraRa.Data.Services;
using Microsoft.EntityFrameworkCore;

namespace RalraRa.App.ViewModels.Catalog;

/// <summary>
/// Вкладка «Цвета»
/// </summary>
public sealed class ColorsTabViewModel : MaterialTabViewModel<Color>
{
    /// <summary>
    /// Colours are registered under the accessory material kind; the base class receives
    /// MaterialKind.Color here.
    /// </summary>
    public ColorsTabViewModel(CatalogServices services) : base(services, MaterialKind.Color) { }

    public override string TitleKey => "Catalog_Tab_Colors";

    /// <summary>
    /// Rows are read without change tracking and sorted by code, so the list order follows the
    /// codes.
    /// </summary>
    protected override Task<List<Color>> QueryAsync(RalraRaDbContext db)
        => db.Colors.AsNoTracking().OrderBy(c => c.Code).ToListAsync();

    protected override bool Matches(Color item, string search)
        => Contains(item.Code, search) || Contains(item.Name, search);

    protected override async Task<IReadOnlyList<string>> OtherUsesAsync(Color item)
    {
        var count = await Usage.CountColorPricesAsync(item.Id);
        // A count of zero or less gives no lines; a count of 3 gives one localized line formatted
        // with 3.
        return count <= 0 ? Array.Empty<string>() : new[] { Loc.Format("Catalog_InColorPrices", count) };
    }

    protected override Task OpenEditorAsync(Color? existing)
    {
        // TakenCodes(existing) becomes the set that Validate checks to reject a duplicate code.
        var vm = new ColorEditorViewModel(Loc, existing, TakenCodes(existing));
        return EditMaterialAsync(vm, existing, vm.ApplyTo);
    }
}

/// <summary>
/// Редактор цвета — добавление и изменение
/// </summary>
public sealed partial class ColorEditorViewModel : Common.EditorViewModel
{
    private readonly IReadOnlySet<string> _takenCodes;

    /// <summary>
    /// A null existing colour puts the base editor in add mode.
    /// </summary>
    public ColorEditorViewModel(Localization.Loc loc, Color? existing, IReadOnlySet<string> takenCodes)
        : base(loc, existing is null)
    {
        _takenCodes = takenCodes;
        Kinds = loc.EnumOptions<ColorKind>();

        // In add mode a fresh Color supplies the starting field values.
        var c = existing ?? new Color();
        Code = c.Code;
        Name = c.Name;
        // First throws if no kind option matches the colour's kind.
        SelectedKind = Kinds.First(k => k.Value == c.Kind);
        SurchargePercent = Core.Common.DecimalParser.Format(c.SurchargePercent);
        PreviewHex = c.PreviewHex ?? string.Empty;
        // Called only after every property holds its starting value.
        EndInitialization();
    }

    protected override string AddTitleKey => "Editor_Color_Add";
    protected override string EditTitleKey => "Editor_Color_Edit";

    public IReadOnlyList<Localization.Option<ColorKind>> Kinds { get; }

    [ObservableProperty] private string _code = string.Empty;
    [ObservableProperty] private string _name = string.Empty;
    [ObservableProperty] private Localization.Option<ColorKind> _selectedKind = null!;
    [ObservableProperty] private string _surchargePercent = string.Empty;
    [ObservableProperty] private string _previewHex = string.Empty;

    public void ApplyTo(Color c)
    {
        c.Code = Code.Trim();
        c.Name = Name.Trim();
        c.Kind = SelectedKind.Value;
        c.SurchargePercent = ReinforcementEditorViewModel.ParseOrZero(SurchargePercent);
        // A blank preview is stored as null; otherwise " #a1b2c3 " becomes "#A1B2C3".
        c.PreviewHex = string.IsNullOrWhiteSpace(PreviewHex) ? null : PreviewHex.Trim().ToUpperInvariant();
    }

    protected override void Validate(Common.ErrorCollector errors)
    {
        var code = errors.Required(nameof(Code), Code, CatalogLimits.CodeMaxLength);
        // The duplicate check runs only when Required returned a code.
        if (code is not null && _takenCodes.Contains(code))
            errors.Add(nameof(Code), "Validation_CodeTaken");

        errors.Required(nameof(Name), Name, CatalogLimits.NameMaxLength);
        // The surcharge must parse as a number from 0 to 500.
        errors.Number(nameof(SurchargePercent), SurchargePercent, 0m, 500m, false, true);

        // The preview is optional and is checked after trimming, the same way ApplyTo trims it.
        if (!string.IsNullOrWhiteSpace(PreviewHex) && !HexPattern().IsMatch(PreviewHex.Trim()))
            errors.Add(nameof(PreviewHex), "Validation_InvalidHexColor");
    }

    /// <summary>
    /// A '#' followed by exactly six hex digits in either case, so "#abc" fails.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^#[0-9A-Fa-f]{6}$")]
    private static partial System.Text.RegularExpressions.Regex HexPattern();
}
