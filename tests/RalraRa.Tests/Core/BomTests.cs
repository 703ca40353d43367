using RalraRa.Core.Bom;
using RalraRa.Core.Constructions;
using RalraRa.Core.Pricing;

namespace RalraRa.Tests.Core;

/// <summary>The bill of materials and price of a construction.</summary>
public class BomTests
{
    private static readonly ConstructionCatalog Catalog = CoreCatalog.Build();
    private static readonly BomPricing Gel = new(new CurrencyConverter(new Dictionary<Currency, decimal>()), Currency.GEL);

    private static BomLine Line(BillOfMaterials bom, BomElement element, MemberSides sides)
        => bom.Lines.Single(l => l.Element == element && l.Sides == sides);

    [Fact]
    public void A_single_sash_window_lists_frame_sash_bead_and_glass_with_prices()
    {
        var bom = BomCalculator.Calculate(CoreCatalog.Window(), Catalog, Gel);

        // 700 × 1400 outer, 3 mm weld per end; 60 mm frame, 8 mm sash overlap, 80 mm sash face.
        Assert.Equal(706m, Line(bom, BomElement.Frame, MemberSides.Top | MemberSides.Bottom).LengthMm);
        Assert.Equal(1406m, Line(bom, BomElement.Frame, MemberSides.Left | MemberSides.Right).LengthMm);
        // The sash is 700 − 2 × 60 + 2 × 8 = 596 mm across its outer edges, plus the 6 mm of weld,
        // which gives 602.
        Assert.Equal(602m, Line(bom, BomElement.Sash, MemberSides.Top | MemberSides.Bottom).LengthMm);
        var bead = Line(bom, BomElement.Bead, MemberSides.Left | MemberSides.Right);
        // The bead is 1400 − 2 × 60 + 2 × 8 − 2 × 80 = 1136 mm with no weld added, and there are
        // two pieces, left and right.
        Assert.Equal((1136m, 2m), (bead.LengthMm!.Value, bead.Quantity));
        var glass = bom.InGroup(BomGroup.Glass).Single();
        Assert.Equal((416m, 1116m, "G4"), (glass.WidthMm!.Value, glass.HeightMm!.Value, glass.Code));
        // 10 GEL/m frame × 2 × (0.706 + 1.406), 12 GEL/m sash, 2 GEL/m bead, 50 GEL/m² glass.
        Assert.Equal(new Money(117.4368m, Currency.GEL), bom.Total);
        Assert.True(bom.IsPriceComplete);
    }

    [Fact]
    public void A_shaped_window_names_each_member_by_its_side()
    {
        // The top slopes down to the left, so each left member is shorter than its right one; the
        // sash is hinged left, so its handle is on the right and its sloped top outgrows the bottom.
        var c = CoreCatalog.Window();
        ConstructionEditor.SetShape(c, ConstructionShape.Trapezoid(c.WidthMm, 1200m, 1400m));
        var bom = BomCalculator.Calculate(c, Catalog, Gel);
        foreach (var element in new[] { BomElement.Frame, BomElement.Sash, BomElement.Bead })
            Assert.True(Line(bom, element, MemberSides.Left).LengthMm < Line(bom, element, MemberSides.Right).LengthMm, element.ToString());
        Assert.True(Line(bom, BomElement.Sash, MemberSides.Top).LengthMm > Line(bom, BomElement.Sash, MemberSides.Bottom).LengthMm);
        Assert.Equal(MemberSides.Right, bom.Lines.Single(l => l.HandleHeightMm is not null).Sides);
    }

    [Fact]
    public void A_mullion_is_shortened_by_its_rule_at_both_ends()
    {
        var bom = BomCalculator.Calculate(CoreCatalog.Window(ConstructionTemplate.DoubleSashWindow), Catalog, Gel);
        var mullion = bom.Lines.Single(l => l.Element == BomElement.Mullion);
        // 1400 − 120 − 10 = 1270 mm between the frame profiles. The mullion splits the field into
        // two panes, hence two glass lines.
        Assert.Equal(1400m - 2 * 60m - 2 * 5m, mullion.LengthMm);
        Assert.Equal(2, bom.InGroup(BomGroup.Glass).Count());
    }

    [Fact]
    public void A_pane_without_glass_keeps_its_line_and_warns()
    {
        var c = CoreCatalog.Window();
        c.Fields.Single().GlassCode = null;
        var bom = BomCalculator.Calculate(c, Catalog, Gel);
        Assert.Contains(bom.Warnings, w => w.MessageKey == "Bom_GlassNotChosen");
        // The glass line stays with an empty code, so the pane is still listed while the price is
        // incomplete.
        Assert.Equal(string.Empty, bom.InGroup(BomGroup.Glass).Single().Code);
        Assert.False(bom.IsPriceComplete);
    }

    [Fact]
    public void An_unknown_system_gives_no_lines()
    {
        var c = CoreCatalog.Window();
        c.SystemCode = "NONE";
        var bom = BomCalculator.Calculate(c, Catalog, Gel);
        Assert.Empty(bom.Lines);
        // The missing geometry gives the only warning; no per-member warnings follow from it.
        Assert.Equal("Bom_NoGeometry", bom.Warnings.Single().MessageKey);
    }
}
