using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.Data.Services;
using RalraRa.Licensing;

namespace RalraRa.App.ViewModels.Cutting;

/// <summary>
/// The services the cutting calculation modules need, bundled once:
/// localisation, the calculation service, dialogs, the licence, export,
/// the gate and snapshots.
/// </summary>
public sealed record CuttingServices(
    Loc Loc,
    CuttingService Cutting,
    IDialogService Dialogs,
    LicenceService Licence,
    PdfExportService Pdf,
    LicenceGate Gate,
    OrderSnapshotService Snapshots);
