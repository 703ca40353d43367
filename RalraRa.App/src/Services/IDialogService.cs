using RalraRa.App.ViewModels.Common;

namespace RalraRa.App.Services;

/// <summary>Resultado de una elección con dos opciones personalizadas.</summary>
public enum DialogChoice
{
    /// <summary>
    /// Cancel is the zero value, so an unset or default DialogChoice reads as a cancel rather than
    /// as either custom option.
    /// </summary>
    Cancel,
    /// <summary>
    /// Matches the first custom label passed to Choose.
    /// </summary>
    First,
    /// <summary>
    /// Matches the second custom label passed to Choose.
    /// </summary>
    Second
}

/// <summary>Diálogos de la aplicación.</summary>
public interface IDialogService
{
    /// <summary>Confirmación Sí/No.</summary>
    bool Confirm(string message);

    /// <summary>Elección de tres vías: dos opciones personalizadas y cancelar.</summary>
    DialogChoice Choose(string message, string first, string second);

    /// <summary>
    /// Returns nothing, so callers cannot tell how or whether the message was dismissed.
    /// </summary>
    void ShowError(string message);

    /// <summary>
    /// Like ShowError, this only notifies and gives no result back.
    /// </summary>
    void ShowInfo(string message);

    /// <summary>Editor de un texto; devuelve false si se cancela.</summary>
    bool ShowEditor(EditorViewModel editor);

    /// <summary>Vista previa y confirmación de una importación.</summary>
    bool ShowImportPreview(ViewModels.Catalog.ImportPreviewViewModel preview);

    /// <summary>Selector de archivo. Devuelve null si se cancela.</summary>
    string PickOpenFile(string filter);

    /// <summary>Selector de guardado.</summary>
    string PickSaveFile(string filter, string defaultFileName, string initialDirectory = null);

    /// <summary>Ventana de activación del licenciamiento.</summary>
    bool ShowActivation(ViewModels.Licence.ActivationViewModel activation);

    /// <summary>Ventana Acerca de.</summary>
    void ShowAbout(ViewModels.Licence.AboutViewModel about);

    /// <summary>Copia el texto al portapapeles.</summary>
    bool SetClipboardText(string text);

    /// <summary>Abre un archivo o una carpeta.</summary>
    bool OpenFile(string path);
}
