/*
 * Loads the constructor's reference data in one pass. It reads profile systems, glass, colors,
 * hardware, reinforcements, currency rates and company settings without change tracking, then
 * builds the catalog. It derives the currency and system options and refreshes the pickers. An
 * undo history is created on the first load that finds an active system, and the outputs are
 * recomputed last.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SkiaSharp;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.Core.Constructions;
using RalraRa.Core.Catalog;
using RalraRa.Core.Pricing;
using RalraRa.Data;
using RalraRa.Data.Services;
using RalraRa.Drawing;

namespace RalraRa.App.ViewModels.Constructor;

public sealed partial class ConstructorViewModel : PageViewModel
{
    public async Task LoadAsync()
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // AsSplitQuery sends the related-collection includes as separate SQL queries, so the
        // profiles, rules and glazing rules do not multiply into one cross-joined result.
        var profileSystems = await db.ProfileSystems.AsNoTracking()
            .Include(s => s.Profiles).ThenInclude(p => p.ColorPrices)
            .Include(s => s.Profiles).ThenInclude(p => p.Reinforcement)
            .Include(s => s.Rules).Include(s => s.GlazingRules).AsSplitQuery()
            .OrderBy(s => s.Code).ToListAsync();
        var glass = await db.Glass.AsNoTracking().OrderBy(g => g.Code).ToListAsync();
        var colors = await db.Colors.AsNoTracking().OrderBy(c => c.Code).ToListAsync();
        var hardware = await db.Hardware.AsNoTracking().OrderBy(h => h.Code).ToListAsync();
        var reinforcements = await db.Reinforcements.AsNoTracking().OrderBy(r => r.Code).ToListAsync();
        var rates = await db.CurrencyRates.AsNoTracking().ToListAsync();
        _rates = ToRateMap(rates);
        var settings = await db.CompanySettings.AsNoTracking().FirstOrDefaultAsync();
        // GEL is used when there is no settings row or it has no default currency.
        var defaultQuoteCurrency = settings?.DefaultQuoteCurrency ?? Currency.GEL;
        Catalog = new ConstructionCatalog(profileSystems, glass, colors, hardware, reinforcements);
        // A currency that is already selected is kept on later loads.
        if (SelectedQuoteCurrency is null)
        {
            // First throws if no option matches the default currency.
            SelectedQuoteCurrency = QuoteCurrencies.First(option => option.Value == defaultQuoteCurrency);
        }

        HasCatalog = profileSystems.Any(s => s.IsActive);
        Systems = profileSystems.Where(IsSystemAvailable).Select(s => Option(s.Code, s.Name)).ToList();
        RefreshSwatches();
        RefreshProfilePickers();

        // The history is built only once, so the Changed handler is attached a single time. With
        // no active system it stays null.
        if (_history is null && HasCatalog)
        {
            // If no system is available, FirstOrDefault gives null and the lookup has nothing to
            // find.
            var system = Catalog.FindSystem(Systems.FirstOrDefault()?.Value);
            // SingleSashWindow is used when there is no system or the system has no model
            // template.
            var template = (system is null ? null : TemplateForModel(system))
                ?? ConstructionTemplate.SingleSashWindow;
            _history = new ConstructionHistory(Template(template), ConstructionHistory.DefaultCapacity);
            _history.Changed += OnHistoryChanged;
        }

        RefreshOutputs();
    }
}
