/*
 * Backs the settings page, which covers the UI language, company details with currency rates, and
 * licence display and activation. ActivateAsync refreshes the licence facts and computes the
 * machine id once in the background. It then loads the company row and all rates into a new
 * CompanySettingsForm, whose save handler calls back into SaveCompanyAndRatesAsync. Each load and
 * each save opens its own short-lived database context from the factory. A language change is
 * applied to Loc and stored through the settings service, and the licence rows are rebuilt after
 * every language switch or successful activation.
 */
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.Core.Pricing;
using RalraRa.Data;
using RalraRa.Licensing;
using RalraRa.Localization;

namespace RalraRa.App.ViewModels;

/// <summary>
/// Settings page: language, company info + exchange rates, licence, and about.
/// </summary>
public sealed partial class SettingsViewModel : PageViewModel
{
    private readonly ISettingsService _settings;
    private readonly IDbContextFactory<RalraRaDbContext> _dbFactory;
    private readonly IDialogService _dialogs;
    private readonly LicenceService _license;
    private readonly LicenceMessages _licenceMessages;
    private readonly ActivationService _activation;

    public override string TitleKey => Loc.Sidebar_Settings;
    public override string IconGlyph => "\uE713"; // Settings

    public IReadOnlyList<LanguageOption> Languages { get; }

    [ObservableProperty]
    public partial LanguageOption? SelectedLanguage { get; set; }

    [ObservableProperty]
    public partial CompanySettingsForm? Company { get; set; }

    [ObservableProperty]
    public partial IReadOnlyList<InfoRow> LicenceRows { get; set; } = [];

    [ObservableProperty]
    public partial string? MachineId { get; set; }

    [ObservableProperty]
    public partial bool CanActivateLicence { get; set; }

    public SettingsViewModel(
        Loc loc,
        ISettingsService settings,
        IDbContextFactory<RalraRaDbContext> dbFactory,
        IDialogService dialogs,
        LicenceService license,
        LicenceMessages licenceMessages,
        ActivationService activation)
        : base(loc)
    {
        _settings = settings;
        _dbFactory = dbFactory;
        _dialogs = dialogs;
        _license = license;
        _licenceMessages = licenceMessages;
        _activation = activation;

        // Each code's display name is looked up under the prefix plus the code, in whatever
        // language is active when the page is built.
        Languages = AppLanguages.All
            .Select(c => new LanguageOption(c, Loc[AppLanguages.DisplayNameKeyPrefix + c]))
            .ToArray();

        // This assignment triggers OnSelectedLanguageChanged, which returns early because the
        // chosen code already equals Loc.Language, so nothing is saved.
        SelectedLanguage = Languages.FirstOrDefault(l => l.Code == Loc.Language);

        // The licence rows come from the messages service, so they are rebuilt whenever the
        // language switches.
        Loc.LanguageChanged += (_, _) => RefreshLicenceFacts();
    }

    public override async Task ActivateAsync()
    {
        RefreshLicenceFacts();

        // The machine id is computed once, off the UI thread.
        MachineId ??= await Task.Run(ComputeMachineId);

        await using var db = await _dbFactory.CreateDbContextAsync();
        // Exactly one company row with Id 1 must exist, or SingleAsync throws. Both reads are
        // untracked because saving uses a separate context.
        var entity = await db.CompanySettings.AsNoTracking().SingleAsync(c => c.Id == 1);
        var rates = await db.CurrencyRates.AsNoTracking().ToListAsync();

        var form = new CompanySettingsForm(Loc, _dialogs, entity, rates);
        form.SetSaveHandler(() => SaveCompanyAndRatesAsync(form));
        Company = form;
    }

    private async Task<bool> SaveCompanyAndRatesAsync(CompanySettingsForm form)
    {
        await using var db = await _dbFactory.CreateDbContextAsync();

        // Loaded with tracking in this context, so the values that ApplyTo copies in are written
        // by SaveChangesAsync.
        var entity = await db.CompanySettings.SingleAsync(c => c.Id == 1);
        form.ApplyTo(entity);

        // One shared timestamp for every rate touched by this save.
        var now = DateTime.UtcNow;
        foreach ((Currency currency, decimal rate) in form.Rates())
        {
            // A missing rate row is added. A changed rate is updated with the shared timestamp. An
            // equal rate is left alone and keeps its earlier UpdatedAtUtc.
            var existing = await db.CurrencyRates.SingleOrDefaultAsync(r => (int)r.Currency == (int)currency);
            if (existing is null)
                db.CurrencyRates.Add(new RalraRa.Core.Catalog.CurrencyRate
                {
                    Currency = currency,
                    RateToGel = rate,
                    UpdatedAtUtc = now,
                });
            else if (existing.RateToGel != rate)
            {
                existing.RateToGel = rate;
                existing.UpdatedAtUtc = now;
            }
        }

        // Checked before saving because SaveChangesAsync resets tracked entries to Unchanged,
        // after which this test would always be false.
        var ratesWritten = db.ChangeTracker.Entries<RalraRa.Core.Catalog.CurrencyRate>()
            .Any(e => e.State is EntityState.Added or EntityState.Modified);
        await db.SaveChangesAsync();
        // The form gets the same timestamp that was written to the changed rows, and none when no
        // rate was written.
        form.MarkSaved(ratesWritten ? now : null);
        return true;
    }

    /// <summary>A successful activation changes the licence facts shown on the page.</summary>
    [RelayCommand]
    private void ActivateLicence()
    {
        // When ShowActivation returns false, the rows shown stay as they are.
        if (_activation.ShowActivation())
            RefreshLicenceFacts();
    }

    [RelayCommand]
    private void ShowAbout() => _activation.ShowAbout();

    partial void OnSelectedLanguageChanged(LanguageOption? value)
    {
        // Picking the language that is already active does nothing, so no redundant settings write
        // happens.
        if (value!.Code == Loc.Language)
            return;

        Loc.SetLanguage(value.Code);
        // Loc switches first, then the code is stored in the current settings and persisted.
        _settings.Current.Language = value.Code;
        _settings.Save();
    }

    private string ComputeMachineId() => _license.GetMachineId();

    /// <summary>The licence rows and whether activation is offered, read from the current licence.</summary>
    private void RefreshLicenceFacts()
    {
        var status = _license.Current;
        LicenceRows = _licenceMessages.Rows(status);
        // Activation is offered only while the current status carries no licence.
        CanActivateLicence = status.Licence is null;
    }
}
