using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Reflection;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.Licensing;

namespace RalraRa.App.ViewModels.Licence;


/// <summary>
/// The About view: version, machine ID and the licence rows, with a way to
/// open the activation dialog.
/// </summary>
public sealed partial class AboutViewModel : ObservableObject
{
    private readonly LicenceService m_Licence;

    private readonly LicenceMessages m_Messages;

    private readonly ActivationService m_Activation;

    private readonly Loc m_Loc;

    private readonly string m_VersionText;

    private readonly string m_MachineId;

    public AboutViewModel(Loc loc, LicenceService licence, LicenceMessages messages, ActivationService activation)
    {
        // Starts empty so the binding has a list before the first refresh below fills it.
        LicenceRows = Array.Empty<InfoRow>();
        m_Loc = loc;
        m_Licence = licence;
        m_Messages = messages;
        m_Activation = activation;
        m_VersionText = loc.Format(Keys.AboutVersion, AppVersion);
        m_MachineId = licence.GetMachineId();
        RefreshLicenceRows();
    }

    [ObservableProperty]
    public partial IReadOnlyList<InfoRow> LicenceRows { get; set; }

    [ObservableProperty]
    public partial bool CanActivate { get; set; }

    public Loc Loc => m_Loc;

    public static string AppVersion
    {
        get
        {
            // Falls back to 1.0.0 when there is no entry assembly or it carries no version.
            Version Ver = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0);
            // Build is -1 when the version has only two parts, so it is clamped to 0; a 2.3
            // version shows as "2.3.0".
            return $"{Ver.Major}.{Ver.Minor}.{Math.Max(Ver.Build, 0)}";
        }
    }

    public string VersionText => m_VersionText;

    public string MachineId => m_MachineId;

    /// <summary>
    /// Rebuilds the licence rows from the current licence; activation stays offered while the
    /// program runs without a licence (trial or view only).
    /// </summary>
    private void RefreshLicenceRows()
    {
        var status = m_Licence.Current;
        LicenceRows = m_Messages.Rows(status);
        CanActivate = status.Licence is null;
    }

    /// <summary>
    /// The rows are rebuilt only when the dialog reports a successful activation; a cancelled or
    /// failed one leaves them as they were.
    /// </summary>
    [RelayCommand]
    private void Activate()
    {
        if (m_Activation.ShowActivation())
        {
            RefreshLicenceRows();
        }
    }
}
