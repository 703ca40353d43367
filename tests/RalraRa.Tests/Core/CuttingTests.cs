/*
 * Checks the cutting planner and optimizer, which lay BOM pieces onto stock bars and stored
 * offcuts for each material group. CuttingPlanner takes jobs, a settings lookup per group key and
 * the stock offcuts, and returns groups, used offcuts, warnings and totals. CuttingOptimizer works
 * on one group and reports bar layouts, remainders, new offcuts, waste and pieces too long for any
 * stock.
 */
using RalraRa.Core.Bom;
using RalraRa.Core.Cutting;
using RalraRa.Core.Pricing;

namespace RalraRa.Tests.Core;

/// <summary>The cutting plan on stock lengths and stored offcuts.</summary>
public class CuttingTests
{
    /// <summary>
    /// The worked sum below shows 4 mm taken per piece and 10 mm trimmed at the bar's start. The
    /// available stock lengths are 6000 and 6500 mm.
    /// </summary>
    private static readonly CuttingSettings Settings = new(4m, 10m, 500m, [6000m, 6500m]);
    /// <summary>
    /// The group for profile F1 of system S70 in colour W, the white frame of the test window.
    /// </summary>
    private static readonly CutGroupKey Frame = CutGroupKey.Create(CutMaterialKind.Profile, "S70", "F1", "W");

    private static CutPiece Piece(decimal length) => new(length, 90m, 90m);

    [Fact]
    public void Two_windows_are_cut_from_stock_and_a_matching_offcut()
    {
        // The BOM of one single-sash window. The converter has no rates because every price is
        // already in GEL.
        var bom = BomCalculator.Calculate(CoreCatalog.Window(), CoreCatalog.Build(),
            new BomPricing(new CurrencyConverter(new Dictionary<Currency, decimal>()), Currency.GEL));
        var offcuts = new[]
        {
            new StockOffcut(7, Frame, 1500m, "A0"),
            // Same profile in another colour: never offered to the white frame.
            new StockOffcut(8, CutGroupKey.Create(CutMaterialKind.Profile, "S70", "F1", "RAL"), 3000m, "A0"),
        };

        // Order A1 asks for two copies of the window, so piece labels carry copies 1 and 2. Every
        // group gets the same settings.
        var plan = CuttingPlanner.Plan([new CutJob("A1", 1, 2, "S70", bom)], (_, _) => Settings, offcuts);

        Assert.Empty(plan.Warnings);
        var frame = plan.Groups.Single(g => g.Key.Equals(Frame));
        // Per window two 706 mm and two 1406 mm members.
        Assert.Equal(8, frame.PieceCount);
        // Only the white 1500 mm offcut is used. It holds a single 1406 mm piece.
        Assert.Equal(7, Assert.Single(plan.UsedOffcuts).Id);
        var offcutBar = frame.OffcutBars.Single();
        Assert.Equal(1406m, Assert.Single(offcutBar.Pieces).Piece.LengthMm);
        Assert.All(frame.NewBars, b => Assert.Contains(b.LengthMm, Settings.StockLengthsMm));
        Assert.All(frame.Bars.SelectMany(b => b.Pieces), p => Assert.Equal("A1", p.Piece.Label!.OrderNumber));
        Assert.Equal(new[] { 1, 2 }, frame.Bars.SelectMany(b => b.Pieces).Select(p => p.Piece.Label!.Copy).Distinct().Order());
        Assert.Equal(plan.Groups.Sum(g => g.PieceCount), plan.Totals.Pieces);
    }

    [Fact]
    public void A_long_remainder_becomes_an_offcut_and_a_short_one_waste()
    {
        var result = CuttingOptimizer.Optimize(Frame, Settings, [Piece(2000m), Piece(2000m)]);
        var bar = Assert.Single(result.Bars);
        Assert.Equal(6000m, bar.LengthMm);
        // 6000 − 2 × 10 trim − 2 × (2000 + 4) = 1972 left, plus one end trim counted back.
        Assert.Equal(1972m, bar.RemainderMm);
        // The new offcut is the 1972 mm remainder plus the 10 mm end trim given back: 1982.
        Assert.Equal(1982m, bar.NewOffcutLengthMm);
        // The first piece starts after the 10 mm trim. The second starts at 10 + 2000 + 4 = 2014.
        Assert.Equal(new[] { 10m, 2014m }, bar.Pieces.Select(p => p.PositionMm));

        var tight = Assert.Single(CuttingOptimizer.Optimize(Frame, Settings, [Piece(5700m)]).Bars);
        Assert.Null(tight.NewOffcutLengthMm);
        // A 5700 mm piece on a 6000 mm bar leaves 300 mm, which is counted as waste rather than
        // kept as an offcut.
        Assert.Equal(300m, tight.WasteMm);
    }

    [Fact]
    public void Pieces_longer_than_any_stock_are_reported_and_bad_settings_refuse_the_group()
    {
        // The 6600 mm piece exceeds the longest stock of 6500 mm and is only reported. The 1000 mm
        // piece still gets its bar.
        var result = CuttingOptimizer.Optimize(Frame, Settings, [Piece(6600m), Piece(1000m)]);
        Assert.Equal(6600m, Assert.Single(result.TooLong).LengthMm);
        Assert.Single(result.Bars);

        var bom = BomCalculator.Calculate(CoreCatalog.Window(), CoreCatalog.Build(),
            new BomPricing(new CurrencyConverter(new Dictionary<Currency, decimal>()), Currency.GEL));
        // F1 gets settings with no stock lengths. Its group is left out of the plan, and a
        // Cutting_NoSettings warning names the code.
        var plan = CuttingPlanner.Plan([new CutJob("A1", 1, 1, "S70", bom)],
            (key, _) => key.Code == "F1" ? Settings with { StockLengthsMm = [] } : Settings, []);
        Assert.DoesNotContain(plan.Groups, g => g.Key.Equals(Frame));
        Assert.Contains(plan.Warnings, w => w.MessageKey == "Cutting_NoSettings" && (string)w.Args[0] == "F1");
    }
}
