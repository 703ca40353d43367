using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.Licensing;
using Res = RalraRa.Localization.Strings;

namespace RalraRa.App;

public partial class App
{
    /// <summary>The major version a licence must name: this program's own.</summary>
    internal static int MajorVersion => typeof(App).Assembly.GetName().Version?.Major ?? 1;

    /// <summary>
    /// Refuses to start while the clock reads earlier than the program last ran during the trial
    /// (a licensed copy does not depend on the clock). Touches only the licence file and the trial
    /// record in the data folder.
    /// </summary>
    private static bool CheckActivationPeriod()
    {
        var status = new LicenceService(AppPaths.DataDirectory, MajorVersion).Evaluate(startTrial: false);
        if (status.Reason != LicenceReason.ClockSetBack)
            return true;
        MessageBox.Show(Loc.Instance[nameof(Res.Licence_ClockTampered)], Loc.Instance[nameof(Res.App_Title)],
            MessageBoxButton.OK, MessageBoxImage.Error);
        return false;
    }

    /// <summary>The start-up licence check; the trial starts only when there was no database yet.</summary>
    private static ActivationAttempt CreateActivationAttempt(IServiceProvider provider, bool databaseExisted) =>
        new(provider.GetRequiredService<LicenceService>(), databaseExisted);
}
