using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.Data;
using RalraRa.Data.Services;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>Bundle of service dependencies consumed by the focused order view-model partial classes.</summary>
public sealed record OrderServices(
    Loc Loc,
    OrderService Orders,
    CustomerService Customers,
    IDbContextFactory<RalraRaDbContext> Db,
    IDialogService Dialogs,
    RalraRa.Licensing.LicenceService Licence,
    LicenceGate Gate,
    Navigator Navigator,
    PdfExportService Pdf,
    OrderSnapshotService Snapshots,
    PaymentService Payments,
    ProfitReportService Profit);
