/*
 * Turns licence state and activation errors into localized text through the Loc indexer and
 * Format. ProblemText maps activation errors, StatusLine chooses a line from the status reason,
 * and ReasonMessage explains why an action was refused. Rows combines StatusLine and ProblemText
 * into label/value rows. Unmapped errors yield an empty string, and unlisted reasons fall back to
 * the view-only or invalid-licence text.
 */
using RalraRa.Licensing;
using RalraRa.App.Localization;


using Strings = jg.ti;
using Res = RalraRa.Localization.Strings;

#pragma warning restore IDE0001
#pragma warning restore IDE0002
#pragma warning restore IDE0003
#pragma warning restore IDE0005
namespace RalraRa.App.Services;

/// <summary>
/// Prevodi stanja i greške licence u poruke.
/// </summary>
public sealed class LicenceMessages
{
    /// <summary>Lokalizacija.</summary>
    private Loc _loc;

    /// <summary>Povezuje prevodilac.</summary>
    public LicenceMessages(Loc loc)
    {
        // Every message below is looked up through this Loc at the moment it is requested; nothing
        // is cached.
        _loc = loc;
    }

    /// <summary>Poruka o problemu pri aktivaciji.</summary>
    public string ProblemText(LicenceActivationError error) => error switch
    {
        LicenceActivationError.NotALicence => _loc[Strings.fw()],
        LicenceActivationError.OtherDevice => _loc[Strings.fX()],
        LicenceActivationError.Revoked => _loc[Strings.fx()],
        LicenceActivationError.Failure => _loc[Strings.fY()],
        _ => string.Empty,
    };

    /// <summary>Statusna linija: licenca, proba do datuma ili zašto je samo pregled.</summary>
    public string StatusLine(LicenceStatus status) => status.Reason switch
    {
        LicenceReason.None when status.Licence is { } licence => _loc.Format(nameof(Res.Licence_Licensed), licence.CustomerName),
        LicenceReason.None => _loc.Format(nameof(Res.Licence_Trial), status.TrialEnds!.Value.ToLocalTime().ToString("d", _loc.Culture)),
        LicenceReason.TrialExpired => _loc[nameof(Res.Licence_Expired)],
        LicenceReason.ClockSetBack => _loc[nameof(Res.Licence_ClockTampered)],
        LicenceReason.Invalid => _loc[nameof(Res.Licence_Invalid)],
        _ => _loc[nameof(Res.Licence_ViewOnlyStart)],
    };

    /// <summary>Zašto je upis, izvoz ili optimizacija odbijena.</summary>
    public string ReasonMessage(LicenceReason reason) => reason switch
    {
        LicenceReason.TrialExpired => _loc[nameof(Res.Licence_Blocked_Expired)],
        LicenceReason.ClockSetBack => _loc[nameof(Res.Licence_Blocked_Clock)],
        LicenceReason.NoLicence => _loc[nameof(Res.Licence_ActionBlocked)],
        _ => _loc[nameof(Res.Licence_Blocked_Invalid)],
    };

    /// <summary>
    /// Redovi o licenci (About i postavke): stanje, pa podaci licence ili kraj probe, pa problem
    /// sačuvane licence ako ga ima.
    /// </summary>
    public IReadOnlyList<InfoRow> Rows(LicenceStatus status)
    {
        // The status row always comes first, whatever the licence state.
        var rows = new List<InfoRow> { new(_loc[nameof(Res.Licence_Field_Status)], StatusLine(status)) };
        // A stored licence takes precedence over the trial: when both are present, only the
        // licence details are listed.
        if (status.Licence is { } licence)
        {
            rows.Add(new(_loc[nameof(Res.Licence_Field_Customer)], licence.CustomerName));
            // The company row is skipped when the name is null or empty. For example, a licence
            // without a company gives status, customer, id, issued and version (five rows), plus a
            // problem row if there is one.
            if (!string.IsNullOrEmpty(licence.CompanyName))
                rows.Add(new(_loc[nameof(Res.Licence_Field_Company)], licence.CompanyName));
            rows.Add(new(_loc[nameof(Res.Licence_Field_Id)], licence.LicenseId));
            // Dates use the short date pattern "d" in the Loc culture.
            rows.Add(new(_loc[nameof(Res.Licence_Field_Issued)], licence.IssueDate.ToString("d", _loc.Culture)));
            rows.Add(new(_loc[nameof(Res.Licence_Field_Version)], licence.MajorVersion.ToString(_loc.Culture)));
        }
        else if (status.TrialEnds is { } trialEnds)
        {
            // The trial end is converted to local time before formatting, matching StatusLine.
            rows.Add(new(_loc[nameof(Res.Licence_Field_TrialEnds)], trialEnds.ToLocalTime().ToString("d", _loc.Culture)));
        }

        // The problem row is added last, after either branch or neither.
        if (status.Problem != LicenceActivationError.None)
            rows.Add(new(_loc[nameof(Res.Licence_Field_Problem)], ProblemText(status.Problem)));
        return rows;
    }

    /// <summary>Razlog iz stanja pri pokretanju.</summary>
    public string ReasonMessage(LicenceStatus status) => ReasonMessage(status.Reason);
}
