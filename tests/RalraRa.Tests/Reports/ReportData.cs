using System.Globalization;
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;
using RalraRa.Core.Pricing;
using RalraRa.Core.Snapshots;
using RalraRa.Reports.Pdf;
using RalraRa.Tests.Core;
using UglyToad.PdfPig;

namespace RalraRa.Tests.Reports;

/// <summary>An order of windows on the small core catalog, with a default hardware line of every kind.</summary>
internal static class ReportData
{
    public static readonly CultureInfo English = CultureInfo.GetCultureInfo("en");

    public static ConstructionCatalog Catalog()
    {
        var core = CoreCatalog.Build();
        var hardware = DefaultHardware.Kinds.Select((kind, i) => new Hardware
        {
            Id = i + 1, ProfileSystemId = 1, Code = $"HW-{kind}", Name = $"{kind} part", Kind = kind,
            Unit = HardwareUnit.Piece, Price = new Money(5m, Currency.GEL), IsDefault = true,
        }).ToList();
        return new ConstructionCatalog(core.Systems, core.Glasses, core.Colors, hardware);
    }

    /// <summary>Order Q-17 for Nino Beridze: position n is a window n × 10 mm wider than the first, at 100 + n GEL.</summary>
    public static Order Order(int positions = 2)
    {
        var order = new Order
        {
            Id = 1, Number = "Q-17", Date = new DateOnly(2025, 3, 10), Currency = Currency.GEL,
            Customer = new Customer { Id = 1, Name = "Nino Beridze", Address = "Rustaveli 5, Tbilisi", Phone = "+995 555 000" },
        };
        for (var n = 1; n <= positions; n++)
        {
            var item = new OrderItem { Name = $"Room {n}", Quantity = 2, UnitMaterialPrice = 100m + n, IsPriceComplete = true };
            var window = CoreCatalog.Window();
            window.WidthMm += (n - 1) * 10m;
            item.SetConstruction(window);
            order.AddItem(item);
        }
        return order;
    }

    public static PdfDocumentContext Context(string? licensee = "Glass Ltd") =>
        new(English, new CompanySettings { Name = "Windows Co" }, licensee, "Q-17", new DateOnly(2025, 3, 11));

    /// <summary>The text of each page of the PDF.</summary>
    public static string[] Pages(byte[] pdf)
    {
        using var document = PdfDocument.Open(pdf);
        return document.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).ToArray();
    }
}
