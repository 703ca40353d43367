/*
 * Editor state for copying a profile system under a new code. The name is prefilled from the
 * source and the code starts blank. Validation requires both fields within the catalog length
 * limits and rejects a code already in the supplied set.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Catalog;

namespace RalraRa.App.ViewModels.Catalog;

public sealed partial class SystemCopyEditorViewModel : EditorViewModel
{
    readonly IReadOnlySet<string> takenCodes;
    [ObservableProperty] string code = string.Empty;
    [ObservableProperty] string name = string.Empty;

    public SystemCopyEditorViewModel(Loc loc, ProfileSystem source, IReadOnlySet<string> takenCodes) : base(loc, true)
    {
        this.takenCodes = takenCodes;
        SourceText = loc.Format("Editor_SystemCopy_Hint", source.Code + " — " + source.Name);
        Code = string.Empty;
        Name = source.Name;
        EndInitialization();
    }
    public string SourceText { get; }
    protected override string AddTitleKey => "Editor_SystemCopy_Title";
    protected override string EditTitleKey => "Editor_SystemCopy_Title";
    protected override void Validate(ErrorCollector errors)
    {
        var normalizedCode = errors.Required(nameof(Code), Code, CatalogLimits.CodeMaxLength);
        // Required returns null when the code fails its own check, so a taken code is only
        // reported for a code that passed it. Whether the match ignores case depends on the
        // comparer of the set that was passed in.
        if (normalizedCode is not null && takenCodes.Contains(normalizedCode))
            errors.Add(nameof(Code), "Validation_CodeTaken");
        errors.Required(nameof(Name), Name, CatalogLimits.NameMaxLength);
    }
}
