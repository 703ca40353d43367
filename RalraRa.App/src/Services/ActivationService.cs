using RalraRa.Licensing;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels.Licence;

using Strings = jg.ti;

#pragma warning restore IDE0001
#pragma warning restore IDE0002
#pragma warning restore IDE0003
#pragma warning restore IDE0005
namespace RalraRa.App.Services;

/// <summary>
/// Vodi dijalog za aktivaciju i o programu.
/// </summary>
public sealed class ActivationService
{
    /// <summary>Lokalizacija.</summary>
    private Loc _loc;

    /// <summary>Licencijski status.</summary>
    private LicenceService _licence;

    /// <summary>Dijalozi.</summary>
    private IDialogService _dialogs;

    /// <summary>Prevodi pitanja i greške aktivacije.</summary>
    private LicenceMessages _messages;

    /// <summary>Povezuje servise.</summary>
    public ActivationService(Loc loc, LicenceService licence,
        IDialogService dialogs, LicenceMessages messages)
    {
        // The services are only stored here; each dialog opened later gets the same instances.
        _loc = loc;
        _licence = licence;
        _dialogs = dialogs;
        _messages = messages;
    }

    /// <summary>Otvara dijalog; vraća da li je aktivacija uspjela.</summary>
    public bool ShowActivation()
    {
        // A new view model is built on every call, so the dialog never keeps input from a previous
        // opening.
        var vm = new ActivationViewModel(_loc, _licence, _dialogs, _messages);

        // The result is whatever the dialog service reports, so success here depends only on that
        // call.
        return _dialogs.ShowActivation(vm);
    }

    /// <summary>Nakon blokirane radnje ponudi aktivaciju.</summary>
    public void OfferActivation(string reason)
    {
        // The reason and the localised offer are joined with a separator; activation opens only if
        // the user confirms, and its outcome is not returned.
        if (_dialogs.Confirm(reason + Strings.cB() + (_loc[Strings.fK()])))
            ShowActivation();
    }

    /// <summary>Otvara dijalog O programu.</summary>
    public void ShowAbout()
    {
        // Passing this service lets the About dialog start activation itself.
        var vm = new AboutViewModel(_loc, _licence, _messages, this);

        _dialogs.ShowAbout(vm);
    }
}
