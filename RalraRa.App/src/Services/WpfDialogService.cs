/*
 * Provides the application's dialogs and shell actions on WPF. Message, editor, import preview,
 * activation and about windows all go through the private ShowDialog helper. That helper picks an
 * owner window, centres the dialog and sets its language from the current UI culture. The file
 * pickers use the Win32 open and save dialogs parented to the same owner and return null on
 * cancel. Clipboard writes retry briefly, and opening a file is handed to the shell.
 */
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using RalraRa.App.Views.Dialogs;
using RalraRa.App.ViewModels.Catalog;
using RalraRa.App.ViewModels.Common;
using RalraRa.App.ViewModels.Licence;

namespace RalraRa.App.Services;

public sealed class WpfDialogService : IDialogService
{
    /// <summary>
    /// ShowDialog returns bool?, so a dialog closed with false or with no result both count as
    /// "no".
    /// </summary>
    public bool Confirm(string message) => ShowDialog(new MessageDialog(message, MessageKind.Question)) == true;

    public DialogChoice Choose(string message, string first, string second)
    {
        var dialog = new MessageDialog(message, MessageKind.Question);
        dialog.SetChoices(first, second);
        // Any result other than true, including closing the window, is Cancel; only after that is
        // the chosen button read.
        if (ShowDialog(dialog) != true)
        {
            return DialogChoice.Cancel;
        }

        return dialog.IsSecondChosen ? DialogChoice.Second : DialogChoice.First;
    }

    public void ShowError(string message) => ShowDialog(new MessageDialog(message, MessageKind.Error));

    public void ShowInfo(string message) => ShowDialog(new MessageDialog(message, MessageKind.Info));

    public bool ShowEditor(EditorViewModel editor) => ShowDialog(new EditorDialog(editor)) == true;

    public bool ShowImportPreview(ImportPreviewViewModel preview) =>
        ShowDialog(new ImportPreviewDialog(preview)) == true;

    public bool ShowActivation(ActivationViewModel activation) =>
        ShowDialog(new ActivationDialog(activation)) == true;

    public void ShowAbout(AboutViewModel about) => ShowDialog(new AboutDialog(about));

    public bool SetClipboardText(string text)
    {
        // The clipboard can be held open by another process, which surfaces as COMException; five
        // attempts with 50 ms pauses mean at most about 250 ms of blocking before false is
        // returned.
        for (var attempt = 0; attempt < 5; attempt++)
        {
            try
            {
                Clipboard.SetText(text);
                return true;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                Thread.Sleep(50);
            }
        }

        return false;
    }

    public string? PickOpenFile(string filter)
    {
        // CheckFileExists makes the dialog reject paths that do not exist, so a returned name
        // points at an existing file.
        var dialog = new Microsoft.Win32.OpenFileDialog { Filter = filter, CheckFileExists = true };
        return dialog.ShowDialog(OwnerWindow()) == true ? dialog.FileName : null;
    }

    public string? PickSaveFile(string filter, string defaultFileName, string? initialDirectory = null)
    {
        // OverwritePrompt makes the dialog ask before replacing an existing file, so callers can
        // write to the returned path directly.
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Filter = filter,
            FileName = defaultFileName,
            OverwritePrompt = true,
        };

        // A blank directory is left unset, so the dialog uses its own default location.
        if (!string.IsNullOrWhiteSpace(initialDirectory))
        {
            dialog.InitialDirectory = initialDirectory;
        }

        return dialog.ShowDialog(OwnerWindow()) == true ? dialog.FileName : null;
    }

    public bool OpenFile(string path)
    {
        try
        {
            // UseShellExecute opens the file with its associated program; the returned Process,
            // which may be null, is only disposed and never waited on.
            using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path)
            {
                UseShellExecute = true,
            });

            return true;
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException or FileNotFoundException)
        {
            ErrorLog.Write(ex);
            return false;
        }
    }

    private static bool? ShowDialog(Window dialog)
    {
        // Показує діалог відносно вікна-власника, якщо воно вже завантажене;
        // інакше — у центрі екрана.
        var owner = OwnerWindow();

        // owner != dialog stops a window from owning itself, and unloaded owners are skipped
        // because WPF refuses an Owner that has not been shown.
        if (owner is not null && owner != dialog && owner.IsLoaded)
        {
            dialog.Owner = owner;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        else
        {
            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        // Sets the dialog's XML language from the current culture, so its bindings format numbers
        // and dates in that culture.
        dialog.Language = XmlLanguage.GetLanguage(Localization.Loc.Instance.Culture.IetfLanguageTag);

        return dialog.ShowDialog();
    }

    /// <summary>Вікно-власник: активне, інакше головне; без застосунку — null.</summary>
    private static Window? OwnerWindow() =>
        Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
        ?? Application.Current?.MainWindow;
}
