using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using RalraRa.Licensing;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.App.ViewModels;
using RalraRa.App.ViewModels.Catalog;
using RalraRa.App;
using RalraRa.Core.Bom;
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;
using RalraRa.Core.Pricing;
using RalraRa.Data;
using RalraRa.Data.Services;
using RalraRa.Reports.Bom;

namespace RalraRa.App.ViewModels.Constructor;


using Tr = RalraRa.App.Localization.Keys;
/// <summary>
/// Модель представления конструктора изделия для выбранной строки заказа.
/// </summary>
public sealed partial class ConstructorViewModel : PageViewModel
{
    private const int DefinitionSchemaVersion = 2000;

    private const int NarrowOverlapTextWidth = 240;

    private readonly IDbContextFactory<RalraRaDbContext> _dbContextFactory;

    private readonly IDialogService _dialogs;

    private readonly LicenceService _licensing;

    private readonly LicenceGate _gate;

    private readonly OrderService _orders;

    private readonly CustomerService _customers;

    private readonly Navigator _navigator;

    private OrderItemEditRequest _orderEdit;

    private Construction? _baseDefinition;

    private ConstructionHistory _history;

    private bool _suppressEdit;

    public override string TitleKey => "Menu_Constructor";

    public override string IconGlyph => RalraRa.App.UI.Icons.Constructor;

    [ObservableProperty]
    public partial BillOfMaterials? Bom { get; private set; }

    [ObservableProperty]
    public partial ListCollectionView? BomRows { get; private set; }

    [ObservableProperty]
    public partial string BomTotalText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial IReadOnlyList<string> BomWarnings { get; private set; } = [];

    public bool HasBomWarnings => BomWarnings.Count > 0;

    /// <summary>Валюты расчета спецификации.</summary>
    public IReadOnlyList<Option<Currency>> QuoteCurrencies => _quoteCurrencies;

    [ObservableProperty]
    public partial Option<Currency>? SelectedQuoteCurrency { get; set; }

    /// <summary>Показывать номера полей.</summary>
    [ObservableProperty]
    public partial bool ShowFieldNumbers { get; set; }

    /// <summary>Пересчитывает спецификацию материалов по текущей конструкции.</summary>
    private void Bom_Recalculate()
    {
        Construction? construction = Construction;
        // Without a construction, a catalog or a chosen quote currency there is no bill to show,
        // so every bill property is cleared together and the view never shows rows left from an
        // earlier calculation.
        if (construction is null || Catalog is null || SelectedQuoteCurrency is null)
        {
            Bom = null;
            BomRows = null;
            BomTotalText = string.Empty;
            BomWarnings = [];
            return;
        }

        BillOfMaterials bom = BomCalculator.Calculate(
            construction,
            Catalog,
            new BomPricing(new CurrencyConverter(_rates), SelectedQuoteCurrency.Value));
        BomText text = new(Loc.Culture);
        // Each group gets exactly one header object, so all rows of a group share the same
        // instance and the grouping below puts them under a single header.
        Dictionary<BomGroup, BomGroupHeader> headers = Enum.GetValues<BomGroup>()
            .ToDictionary(group => group, group => new BomGroupHeader(text[group], BomGroupMap(group)));
        // A missing unit price or line total is shown as a dash rather than zero, so an unpriced
        // line cannot pass as free.
        ListCollectionView rows = new(bom.Lines
            .Select(line => new BomRow(
                line.Name,
                line.NumberCode,
                text.Quantity(line),
                line.UnitPrice is null ? text.DashForPrices() : text.Money(line.UnitPrice.Value),
                line.LineTotal is null ? text.DashForPrices() : text.Money(line.LineTotal.Value),
                headers[line.Group],
                line))
            .ToList());
        // Rows are grouped by the header object itself, not by the group enum, so the header's
        // text and mapping reach the group header template.
        rows.GroupDescriptions.Add(new PropertyGroupDescription(nameof(BomRow.GroupHeader)));

        Bom = bom;
        BomRows = rows;
        // The total always shows, even when some prices are missing; in that case a note is
        // appended saying the estimate is incomplete.
        BomTotalText = text.Format(Tr.Total, bom.Currency) + ": " + text.Money(bom.Total.Amount)
            + (bom.IsPriceComplete ? "" : "  (" + text[Tr.EstimateIsIncomplete] + ")");
        // Warnings from the bill calculation come first, followed by the construction check
        // warnings.
        var warnings = new List<string>();
        warnings.AddRange(bom.Warnings.Select(text.Warning));
        warnings.AddRange(ValidationWarnings(construction, Catalog));
        BomWarnings = warnings.AsReadOnly();
    }

    [RelayCommand]
    private void ExportBom()
    {
        BillOfMaterials? bom = Bom;
        Construction? construction = Construction;
        // An empty bill is refused just like a missing one, so no spreadsheet is ever written
        // without lines.
        if (bom is null || bom.Lines.Count == 0 || construction is null)
        {
            _dialogs.ShowError(Loc[Tr.NodeOccursWhenConstructorSizeComplete]);
            return;
        }
        // The licence check runs before the save dialog, so a refused export never asks for a file
        // name.
        if (!_gate.EnsureCanExport()) return;

        string size = FormatMm(construction.WidthMm) + "×" + FormatMm(construction.HeightMm);
        string? path = _dialogs.PickSaveFile(
            Loc[Tr.ExportBomXlsxTitle],
            Loc.Format(Tr.ExportBomFileNameFormat, size) + ".xlsx");
        if (path is null) return;

        ProfileSystem? system = Catalog?.FindSystem(construction.SystemCode);
        Color? color = Catalog?.FindColor(construction.ColorCode);
        string title = Loc.Format(Tr.ExportBomTitleFormat,
            Loc.EnumText(construction.Type), FormatMm(construction.WidthMm), FormatMm(construction.HeightMm));
        IReadOnlyList<string> meta =
        [
            Loc.Format(Tr.SystemFormat, system is null ? construction.SystemCode : $"{system.Code} — {system.Name}"),
            Loc.Format(Tr.ColorFormat, color is null ? Loc[Tr.NodeDefaultColor] : $"{color.Code} — {color.Name}"),
            Loc.Format(Tr.ExportBomCreatedFormat, DateTime.Now.ToString("dd.MM.yyyy", Loc.Culture))
        ];
        var document = new BomDocumentInfo(title, meta);

        // Only file access errors are caught and reported; any other exception from writing the
        // workbook propagates to the caller.
        try
        {
            using (FileStream stream = File.Create(path))
            {
                BomWorkbook.Write(stream, bom, document, Loc.Culture, _licensing.Current.IsTrial());
            }
            _dialogs.ShowInfo(Loc.Format(Tr.BomSavedFormat, path));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError(Loc.Format(Tr.FileSaveErrorFormat, ex.Message));
        }
    }

    private static Dictionary<Currency, decimal> ToRateMap(IEnumerable<CurrencyRate> rates)
    {
        // Rates of zero or below are left out of the map. A repeated currency would make
        // ToDictionary throw.
        return rates
            .Where(rate => rate.Rate > 0)
            .ToDictionary(rate => rate.Currency, rate => rate.Rate);
    }
}
