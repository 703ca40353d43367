/*
 * Base for navigable pages, giving a title looked up from the subclass's TitleKey, an icon glyph
 * and an activation step that does nothing unless overridden.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;

namespace RalraRa.App.ViewModels;

public abstract class PageViewModel : ObservableObject
{
    private readonly Loc loc;
    public abstract string TitleKey { get; }
    public abstract string IconGlyph { get; }

    protected PageViewModel(Loc loc)
    {
        this.loc = loc;
        Loc.LanguageChanged += OnLanguageChanged;
    }

    public string Title => Loc[TitleKey];
    protected Loc Loc => loc;

    public virtual Task ActivateAsync() => Task.CompletedTask;

    protected virtual void OnLanguageChanged()
    {
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        // Title is re-raised before the subclass hook runs on a language change.
        OnPropertyChanged(nameof(Title));
        OnLanguageChanged();
    }
}
