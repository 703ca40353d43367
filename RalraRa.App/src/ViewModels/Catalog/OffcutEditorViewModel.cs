/*
 * Backs the add-or-edit form for an offcut: the constructor copies an existing offcut, or a new
 * one preset to the first offered system, into text-bound observable properties, then calls
 * EndInitialization. Changing the kind or the system raises change notifications for Codes and
 * HasSystemAndColor, so the code suggestions and the system and colour fields follow the
 * selection. Validate checks the text fields, and ApplyTo writes them back into an Offcut.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Cutting;

namespace RalraRa.App.ViewModels.Catalog;

public sealed partial class OffcutEditorViewModel : EditorViewModel
{
    private readonly OffcutChoices _choices;
    private readonly IReadOnlyList<Option<CutMaterialKind>> _kinds;

    public OffcutEditorViewModel(Loc loc, Offcut? existing, OffcutChoices choices) : base(loc, existing is null)
    {
        _choices = choices;
        _kinds = loc.EnumOptions<CutMaterialKind>();
        // A null existing means add mode; if Systems is empty, FirstOrDefault gives null, which
        // the next lines turn into an empty string.
        var source = existing ?? new Offcut { SystemCode = choices.Systems.FirstOrDefault() };
        // First looks up the localized option whose value equals the source kind, so that kind
        // must appear in the enum options.
        SelectedKind  = Kinds.First(k => k.Value == source.Kind);
        SystemCode    = source.SystemCode ?? string.Empty;
        Code          = source.Code;
        ColorCode     = source.ColorCode ?? string.Empty;
        // ReinforcementEditorViewModel.FormatOrBlank turns the stored length into the text field value;
        // ApplyTo parses it back with ParseOrZero.
        LengthMm      = ReinforcementEditorViewModel.FormatOrBlank(source.LengthMm, existing);
        SourceOrderNumber = source.SourceOrderNumber ?? string.Empty;
        Note          = source.Note ?? string.Empty;
        EndInitialization();
    }

    public IReadOnlyList<Option<CutMaterialKind>> Kinds => _kinds;
    public IReadOnlyList<string> Systems => _choices.Systems;
    public IReadOnlyList<string> Colors  => _choices.Colors;

    /// <summary>Υπάρχοντες κωδικοί για τον επιλεγμένο τύπο (και σύστημα υπό-ράβδων).</summary>
    public IReadOnlyList<string> Codes => SelectedKind.Value switch
    {
        CutMaterialKind.Reinforcement => _choices.Reinforcements,
        CutMaterialKind.Bead          => _choices.BeadsBySystem.GetValueOrDefault(SystemCode.Trim()) ?? Array.Empty<string>(),
        _                             => _choices.ProfilesBySystem.GetValueOrDefault(SystemCode.Trim()) ?? Array.Empty<string>()
    };

    /// <summary>Υπό-ράβδοι: σύστημα + χρώμα (προαιρετικό)· οι ενισχύσεις όχι.</summary>
    public bool HasSystemAndColor => SelectedKind.Value != CutMaterialKind.Reinforcement;

    /// <summary>
    /// A new kind changes which list Codes reads from and whether the system and colour fields
    /// apply, so both are re-announced.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Codes), nameof(HasSystemAndColor))]
    private Option<CutMaterialKind> selectedKind;
    /// <summary>
    /// Codes looks up bead and profile codes by the trimmed system code, so each edit to it
    /// refreshes the suggestions.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Codes))] private string systemCode = string.Empty;
    [ObservableProperty] private string code = string.Empty;
    [ObservableProperty] private string colorCode = string.Empty;
    [ObservableProperty] private string lengthMm = string.Empty;
    [ObservableProperty] private string sourceOrderNumber = string.Empty;
    [ObservableProperty] private string note = string.Empty;

    protected override string AddTitleKey  => "Editor_Offcut_Add";
    protected override string EditTitleKey => "Editor_Offcut_Edit";

    public void ApplyTo(Offcut o)
    {
        // Profiles and beads keep system and colour, but reinforcements store null, so values
        // typed before switching the kind to reinforcement are dropped.
        var bar = SelectedKind.Value != CutMaterialKind.Reinforcement;
        o.Kind              = SelectedKind.Value;
        o.SystemCode        = bar ? NullIfBlank(SystemCode) : null;
        o.Code              = Code.Trim();
        o.ColorCode         = bar ? NullIfBlank(ColorCode) : null;
        o.LengthMm          = ReinforcementEditorViewModel.ParseOrZero(LengthMm);
        o.SourceOrderNumber = NullIfBlank(SourceOrderNumber);
        o.Note              = NullIfBlank(Note);
    }

    protected override void Validate(ErrorCollector errors)
    {
        errors.Required(nameof(Code), Code, 50);
        // System and colour are checked only for kinds that store them, matching ApplyTo.
        if (HasSystemAndColor)
        {
            errors.Required(nameof(SystemCode), SystemCode, 50);
            errors.MaxLength(nameof(ColorCode),  ColorCode, 50);
        }
        errors.Number(nameof(LengthMm), LengthMm, 0m, StockLengths.MaxLengthMm, true, true);
        errors.MaxLength(nameof(SourceOrderNumber), SourceOrderNumber, Offcut.SourceMaxLength);
        errors.MaxLength(nameof(Note), Note, 500);
    }

    /// <summary>
    /// Trims kept text, for example "  A12 " becomes "A12", while empty or whitespace-only input
    /// becomes null.
    /// </summary>
    private static string? NullIfBlank(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
