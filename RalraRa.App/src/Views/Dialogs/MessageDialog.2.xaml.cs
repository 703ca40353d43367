using System.Windows;

namespace RalraRa.App.Views.Dialogs;

/// <summary>Tipo de mensaje.</summary>
public enum MessageKind
{
    /// <summary>
    /// Info is the zero value, so a default MessageKind is informational.
    /// </summary>
    Info,
    Error,
    Question
}
