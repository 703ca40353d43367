using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App.Localization;

namespace RalraRa.App.ViewModels.Common;

/// <summary>
/// Base class for all add/edit dialogs. Holds the shared state (busy, per-property
/// validation errors) and implements <see cref="INotifyDataErrorInfo"/> so the forms can
/// surface errors instead of building two slightly different dialogs per entity.
/// <para>
/// An error is shown only for a field the user has changed. The first Save attempt makes
/// every invalid field visible at once, each with a translated message.
/// </para>
/// </summary>
public abstract partial class EditorViewModel : ObservableObject, INotifyDataErrorInfo
{
    private Dictionary<string, List<string>> _errors = new();
    private readonly HashSet<string> _everBlurred = new();

    private bool _initializing = true;
    private bool _saveAttempted;

    private Func<Task<bool>>? _saveHandler;
    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

    /// <summary>Raised when the dialog should be closed. The argument is the dialog result.</summary>
    public event EventHandler<bool>? CloseRequested;

    private readonly bool _isNew;

    /// <summary>True when creating a new record; false when editing an existing one.</summary>
    public bool IsNew => _isNew;

    /// <summary>Localized title of the dialog.</summary>
    public string Title => Loc[IsNew ? AddTitleKey : EditTitleKey];

    /// <summary>True while any property currently carries a validation error.</summary>
    public bool HasErrors => _errors.Keys.Any(IsVisible);

    /// <summary>True while a save is in flight; the Save button is disabled during this time.</summary>
    [ObservableProperty]
    public partial bool IsBusy { get; set; }

    protected Loc Loc { get; }

    protected abstract string AddTitleKey { get; }
    protected abstract string EditTitleKey { get; }

    protected EditorViewModel(Loc loc, bool isNew)
    {
        Loc = loc;
        _isNew = isNew;
    }

    /// <summary>Inject the persistence callback. Subclasses call it per save attempt.</summary>
    public void SetSaveHandler(Func<Task<bool>> save) => _saveHandler = save;

    /// <summary>
    /// Validation rules live in the subclasses: populate the supplied collector with one
    /// entry per invalid property. Returning an empty collector means the form is valid.
    /// </summary>
    protected abstract void Validate(ErrorCollector errors);

    public IEnumerable GetErrors(string? propertyName)
    {
        // Returning an empty array for a hidden or error-free property keeps WPF from showing a
        // stale template.
        if (propertyName is null || !IsVisible(propertyName) || !_errors.TryGetValue(propertyName, out var messages))
            return Array.Empty<string>();
        return messages;
    }

    /// <summary>
    /// Ends the initialization phase after subclass state has been populated: property
    /// changes start to be tracked and validated, and errors stay hidden until the user
    /// edits the field. Call it from the form subclass's constructor once every
    /// constructor-assigned property has been set to its real starting value.
    /// </summary>
    protected void EndInitialization()
    {
        _initializing = false;
        Revalidate();
    }

    public bool Revalidate()
    {
        var collector = new ErrorCollector(Loc);
        Validate(collector);
        var newErrors = collector.Errors;

        // Every key that had an error before or has one now gets ErrorsChanged raised, including
        // keys whose errors just cleared, so bindings drop stale highlights.
        var changed = _errors.Keys.Union(newErrors.Keys).ToList();
        // The whole dictionary is replaced rather than edited, so GetErrors only ever returns
        // lists from one complete validation pass.
        _errors = newErrors;

        foreach (var key in changed)
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(key));

        OnPropertyChanged(nameof(HasErrors));
        // The result counts hidden errors too, so Save stops on any invalid field even if it was
        // never shown.
        return _errors.Count == 0;
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        // Until EndInitialization runs, constructor assignments neither mark fields as touched nor
        // trigger validation, so a form opens without error highlights. The state properties are
        // excluded so raising them does not loop back into Revalidate.
        if (_initializing || e.PropertyName is null || IgnoredProperties.Contains(e.PropertyName))
            return;
        _everBlurred.Add(e.PropertyName);
        Revalidate();
    }

    private static readonly HashSet<string> IgnoredProperties = new()
    {
        nameof(IsBusy),
        nameof(HasErrors),
        nameof(Title),
    };

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Save is an explicit commit attempt, so every invalid field — touched or not —
        // becomes visible at once instead of only the ones the user already changed.
        _saveAttempted = true;
        // Revalidate runs before the busy check, so a second Save click during a save still makes
        // all errors visible but does not start another save.
        if (!Revalidate() || _saveHandler is null || IsBusy)
            return;

        IsBusy = true;
        // The finally block clears IsBusy even when the handler throws or returns false. On false
        // the dialog stays open.
        try
        {
            var ok = await _saveHandler();
            if (ok)
                CloseRequested?.Invoke(this, true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// A field's error is visible once the field has changed at least once, or for every field
    /// after the first Save attempt. Nothing in this class resets _saveAttempted.
    /// </summary>
    private bool IsVisible(string propertyName) => _saveAttempted || _everBlurred.Contains(propertyName);
}

/// <summary>
/// Collects validation errors during a <see cref="EditorViewModel.Validate"/> pass. Rules
/// call into it with the property name being validated, and the collector stores the
/// localized message. If multiple rules fire for the same property, all of their
/// messages are kept for that property.
/// </summary>
public sealed class ErrorCollector
{
    private Loc Loc;

    public ErrorCollector(Loc loc)
    {
        Loc = loc;
    }

    public Dictionary<string, List<string>> Errors { get; } = new();

    public void Add(string property, string messageKey, params object[] args)
    {
        // Messages are appended, so several rules failing on one property all keep their text.
        if (!Errors.TryGetValue(property, out var messages))
            Errors[property] = messages = new List<string>();
        messages.Add(Loc.Format(messageKey, args));
    }

    public void Add(string property, RalraRa.Core.Common.ValidationError error)
    {
        if (!Errors.TryGetValue(property, out var messages))
            Errors[property] = messages = new List<string>();
        messages.Add(Loc.Text(error));
    }

    public bool Has(string property) => Errors.ContainsKey(property);

    /// <summary>
    /// Flags <paramref name="property"/> as required-but-empty. Use this for mandatory
    /// text fields so leaving them blank produces a translated "required" error on Save
    /// instead of being silently trimmed to null or crossing the DB NOT NULL constraint.
    /// </summary>
    public string? Required(string property, string? text, int maxLength)
    {
        var trimmed = text?.Trim() ?? string.Empty;
        if (trimmed.Length == 0)
        {
            Add(property, Keys.Validation.Required);
            return null;
        }
        // After the required check, text longer than maxLength still adds a MaxLength error and
        // returns null. Either failure gives null.
        return MaxLength(property, trimmed, maxLength);
    }

    public string? MaxLength(string property, string? text, int maxLength)
    {
        var trimmed = text?.Trim();
        // Empty or whitespace text is accepted here and comes back as null. Only non-empty trimmed
        // text over maxLength is rejected.
        if (trimmed is not null && trimmed.Length > 0 && trimmed.Length > maxLength)
        {
            Add(property, Keys.Validation.MaxLength, maxLength);
            return null;
        }

        return string.IsNullOrEmpty(trimmed) ? null : trimmed;
    }

    public decimal? Number(string property, string? text, decimal min, decimal max,
                           bool minExclusive = false, bool required = true)
    {
        // Whitespace counts as empty. With required false this returns null and records no error.
        if (string.IsNullOrWhiteSpace(text))
        {
            if (required)
                Add(property, Keys.Validation.Required);
            return null;
        }

        if (!RalraRa.Core.Common.DecimalParser.TryParse(text, out var parsed))
        {
            Add(property, Keys.Validation.NotNumber);
            return null;
        }

        // With minExclusive, min itself is rejected. For min 0, max 100 exclusive, 0 fails, 0.01
        // passes and 100 passes.
        if (parsed > max || parsed < min || (minExclusive && parsed == min))
        {
            Add(property, minExclusive ? Keys.Validation.RangeExclusive : Keys.Validation.RangeInclusive,
                RalraRa.Core.Common.DecimalParser.Format(min),
                RalraRa.Core.Common.DecimalParser.Format(max));
            return null;
        }

        return parsed;
    }

    public void NotNull(string property, object? value)
    {
        if (value is null)
            Add(property, Keys.Validation.Required);
    }

}
