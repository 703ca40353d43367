/*
 * Takes licence text, pasted or read from a chosen file, and passes it to the licence service,
 * showing either a localised problem or a confirmation. ChooseFile checks the file size, stores
 * the trimmed content in LicenceText and then calls Activate directly, so picking a file also
 * activates it. Activate clears any earlier error first and, on success, raises CloseRequested
 * with true so the owning dialog can close. The machine ID and status line are read once in the
 * constructor and are not refreshed later.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.IO;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.Licensing;

namespace RalraRa.App.ViewModels.Licence;

/// <summary>
/// Licence activation: paste + choose-file entry, machine-ID copy, the
/// confirmation after a successful activation and validation error display.
/// </summary>
public sealed partial class ActivationViewModel : ObservableObject
{
    /// <summary>
    /// Files over 65536 bytes are refused before reading and reported as not a licence.
    /// </summary>
    private const long MaxLicenceFileBytes = 65536L;

    private readonly LicenceService m_Licence;

    private readonly IDialogService m_Dialogs;

    private readonly LicenceMessages m_Messages;

    private readonly Loc m_Loc;

    private readonly string m_MachineId;

    private readonly string m_StatusText;

    public ActivationViewModel(Loc loc, LicenceService licence, IDialogService dialogs, LicenceMessages messages)
    {
        LicenceText = string.Empty;
        m_Loc = loc;
        m_Licence = licence;
        m_Dialogs = dialogs;
        m_Messages = messages;
        m_MachineId = licence.GetMachineId();
        m_StatusText = messages.StatusLine(licence.Current);
    }

    /// <summary>
    /// Raised only with true, and only after a successful activation.
    /// </summary>
    public event EventHandler<bool>? CloseRequested;

    /// <summary>
    /// Each text change re-checks CanActivate, so text that is empty or only whitespace keeps the
    /// command disabled.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor("ActivateCommand")]
    public partial string LicenceText { get; set; }

    [ObservableProperty]
    public partial string? ErrorMessage { get; set; }

    [ObservableProperty]
    public partial string? CopiedMessage { get; set; }

    public Loc Loc => m_Loc;

    public string MachineId => m_MachineId;

    public string StatusText => m_StatusText;

    /// <summary>Copy the machine ID; flips to the Copied state on success.</summary>
    [RelayCommand]
    private void CopyMachineId() => CopiedMessage = m_Dialogs.SetClipboardText(MachineId) ? Loc[51] : Loc[52];

    [RelayCommand]
    private void ChooseFile()
    {
        string? Path = m_Dialogs.PickOpenFile(Loc[50]);
        if (Path == null)
        {
            return;
        }
        try
        {
            // The size check sits inside the try because reading the length can also throw
            // IOException.
            if (new FileInfo(Path).Length > MaxLicenceFileBytes)
            {
                ErrorMessage = Loc.Format(53, m_Messages.ProblemText(LicenceActivationError.NotALicence));
                return;
            }
            LicenceText = File.ReadAllText(Path).Trim();
        }
        catch (Exception Ex) when (Ex is IOException or UnauthorizedAccessException)
        {
            ErrorMessage = Loc.Format(49, Ex.Message);
            return;
        }
        Activate();
    }

    private bool CanActivate() => !string.IsNullOrWhiteSpace(LicenceText);

    /// <summary>§7: the reveal runs only after validation succeeds.</summary>
    [RelayCommand(CanExecute = "CanActivate")]
    private void Activate()
    {
        // Cleared first so an error from an earlier attempt does not linger after this one.
        ErrorMessage = null;
        ActivationOutcome Outcome;
        try
        {
            Outcome = m_Licence.ApplyFileContent(LicenceText);
        }
        catch (Exception Ex) when (Ex is IOException or UnauthorizedAccessException)
        {
            ErrorMessage = Loc.Format(54, Ex.Message);
            return;
        }
        if (!Outcome.IsSuccess)
        {
            ErrorMessage = Loc.Format(53, m_Messages.ProblemText(Outcome.Problem));
            return;
        }
        // On success, Info is taken to be set, so it is dereferenced without a null check.
        m_Dialogs.ShowInfo(Loc.Format(55, Outcome.Info!.CustomerName));
        this.CloseRequested?.Invoke(this, true);
    }
}
