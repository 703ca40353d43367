namespace RalraRa.Core.Common;

/// <summary>
/// A validation finding. Carries a resource key and its arguments, not a sentence.
/// </summary>
public sealed class ValidationError(string field, string messageKey, params object[] args)
{
    public string Field { get; } = field;
    public string MessageKey { get; } = messageKey;
    /// <summary>
    /// The params array is kept as passed, so a call with no arguments gives an empty list.
    /// </summary>
    public IReadOnlyList<object> Args { get; } = args;

    /// <summary>
    /// Shows the key, not a translated message, for logs and debugging.
    /// </summary>
    public override string ToString() => $"{Field}: {MessageKey}";
}
