using Microsoft.EntityFrameworkCore;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.Data;

namespace RalraRa.App.ViewModels.Catalog;

/// <summary>
/// Bundles everything every catalog editor (profiles, dichte, fittings, hardware,
/// colours) needs: Loc, the Db factory, dialogs, the licence gate. Passing one object
/// instead of four keeps the constructor signatures readable at call sites and means
/// adding a new shared service doesn't require touching every window's constructor.
/// </summary>
public sealed record CatalogServices(
    Loc Loc,
    IDbContextFactory<RalraRaDbContext> Db,
    IDialogService Dialogs,
    LicenceGate Gate);
