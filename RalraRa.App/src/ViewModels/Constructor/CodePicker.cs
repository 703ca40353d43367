using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;

namespace RalraRa.App.ViewModels.Constructor;

/// <summary>
/// Shared state behind the constructor's code pickers: a label, the option list and the
/// picked code. Subclasses supply the option list and call <see cref="Refresh"/> when it changes.
/// </summary>
public abstract partial class CodePicker : ObservableObject
{
    /// <summary>Code of elements that store no code.</summary>
    public const string None = "";

    /// <summary>
    /// Set only for the duration of Refresh, so selection changes made there are not reported as
    /// user picks.
    /// </summary>
    bool suppress;

    /// <summary>Fires with the new raw code only for genuine user picks, never <see cref="Refresh"/>.</summary>
    public event EventHandler<string>? Picked;

    [ObservableProperty]
    public partial string Label { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial IReadOnlyList<Option<string>> Options { get; private set; } = Array.Empty<Option<string>>();

    [ObservableProperty]
    public partial Option<string>? Selected { get; set; }

    [ObservableProperty]
    public partial bool IsVisible { get; private set; } = true;

    /// <summary>
    /// Updates label, visibility, options and selection in one shot without raising
    /// <see cref="Picked"/>. Without an explicit selection the first option is selected.
    /// </summary>
    protected void Refresh(string label, bool visible, IReadOnlyList<Option<string>> options, Option<string>? selected)
    {
        // Raised before any property is assigned, because Selected changes inside this block must
        // not fire Picked.
        suppress = true;
        try
        {
            Label = label;
            IsVisible = visible;
            Options = options;
            // Throws when options is empty and no selection is given, since options[0] needs at
            // least one entry.
            Selected = selected ?? options[0];
        }
        finally
        {
            // Cleared in finally so a throwing assignment cannot leave later user picks silenced.
            suppress = false;
        }
    }

    partial void OnSelectedChanged(Option<string>? value)
    {
        // A null selection, such as a cleared list, is never reported.
        if (!suppress && value is not null)
            Picked?.Invoke(this, value.Value);
    }
}
