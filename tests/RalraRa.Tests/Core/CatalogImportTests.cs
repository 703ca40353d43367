/*
 * Checks that the catalog import validator turns profile, price and glazing rows into an import
 * plan against a fixed snapshot, keeping the good rows and refusing each bad one with its row
 * number and message key. Snapshot stands in for the catalog already stored, and Profile fills
 * every column a case does not vary, so each row differs from a good row only in the field under
 * test.
 */
using RalraRa.Core.Catalog;
using RalraRa.Core.Catalog.Import;
using RalraRa.Core.Pricing;

namespace RalraRa.Tests.Core;

/// <summary>A catalog workbook's rows are checked before anything is imported.</summary>
public class CatalogImportTests
{
    /// <summary>
    /// System S70 holds F1 as a frame, B1 as a bead and an archived OLD frame. R1 sits in its own
    /// list and is accepted as a reinforcement code in the first test. G4 is the only glass and GI
    /// is a gasket tied to S70. The glazing test relies on B1 being a bead and F1 not.
    /// </summary>
    private static readonly CatalogSnapshot Snapshot = new(
        ["S70"],
        [("S70", "F1", new LinearItemInfo(1.2m, PriceUnit.PerMetre)), ("S70", "B1", new LinearItemInfo(0.1m, PriceUnit.PerMetre)),
         ("S70", "OLD", new LinearItemInfo(1m, PriceUnit.PerMetre, IsArchived: true))],
        [("R1", new LinearItemInfo(2m, PriceUnit.PerKg))],
        ["G4"],
        ["GI"],
        [("S70", "F1", ProfileRole.Frame), ("S70", "B1", ProfileRole.Bead), ("S70", "OLD", ProfileRole.Frame)],
        [("GI", new HardwareInfo(HardwareKind.Gasket, HardwareUnit.Metre, "S70"))]);

    /// <summary>
    /// The code doubles as the name. The price column is "12,50" with a decimal comma, which the
    /// first test expects to be read as 12.5 GEL.
    /// </summary>
    private static ProfileImportRow Profile(int row, string system, string code, string role = "Frame",
        string weight = "1.2", string unit = "PerMetre", string reinforcement = "", string isDefault = "")
        => new(row, system, code, code, role, "60", "70", weight, "12,50", "GEL", unit, reinforcement, isDefault);

    [Fact]
    public void Good_rows_are_planned_and_each_bad_row_is_refused_with_its_reason()
    {
        // Trace of the rows: row 2 adds the new X1 and row 3 updates the existing F1. Row 4 names
        // the unknown system S99. Row 5 repeats row 2 in lower case, so matching ignores case. Row
        // 6 is priced per kg but has no weight. Row 7 is a second default in S70 after row 2. Row
        // 8 has a role the parser does not know. Price row 3 names glass G9, which is not in the
        // snapshot.
        var plan = CatalogImportValidator.Validate(
            [
                Profile(2, "S70", "X1", isDefault: "1", reinforcement: "R1"),
                Profile(3, "S70", "F1"),
                Profile(4, "S99", "X2"),
                Profile(5, "s70", "x1"),
                Profile(6, "S70", "X3", weight: "", unit: "PerKg"),
                Profile(7, "S70", "X4", isDefault: "1"),
                Profile(8, "S70", "X5", role: "Window"),
            ],
            [new PriceImportRow(2, "Glass", "", "G4", "40", "GEL", ""), new PriceImportRow(3, "Glass", "", "G9", "40", "GEL", "")],
            Snapshot);

        Assert.Equal(["X1", "F1"], plan.Profiles.Select(p => p.Code));
        Assert.Equal((1, 1), (plan.ProfilesToAdd, plan.ProfilesToUpdate));
        var first = plan.Profiles[0];
        Assert.Equal((new Money(12.5m, Currency.GEL), true, "R1"), (first.Price, first.MakeDefault, first.ReinforcementCode));
        Assert.Equal("G4", Assert.Single(plan.Prices).Code);
        // Five refused profile rows plus one refused price row.
        Assert.Equal(6, plan.RejectedRowCount);
        // Profile errors come first in row order, then price errors, which is why price row 3
        // comes last.
        Assert.Equal(
            [(4, "Import_Err_UnknownSystem"), (5, "Import_Err_DuplicateInFile"), (6, "Import_Err_WeightRequiredForPerKg"),
             (7, "Import_Err_DuplicateDefault"), (8, "Import_Err_UnknownValue"), (3, "Import_Err_UnknownItem")],
            plan.Errors.Select(e => (e.Row, e.MessageKey)));
        // The duplicate error's value is "2", the row where the code first appeared.
        Assert.Equal("2", plan.Errors[1].Value);
    }

    [Fact]
    public void A_bad_glazing_row_holds_back_the_other_rows_of_its_system()
    {
        // Row 3's range of 24 to 30 overlaps row 2's range of 20 to 26. Row 4 names F1, a frame,
        // as its bead. Row 2 is valid on its own, but because it shares system S70 with the bad
        // rows it is skipped as well, and that error is listed after the real ones.
        var plan = CatalogImportValidator.Validate([], [], Snapshot, glazingRows:
            [
                new GlazingImportRow(2, "S70", "20", "26", "B1", "GI", ""),
                new GlazingImportRow(3, "S70", "24", "30", "B1", "", ""),
                new GlazingImportRow(4, "S70", "32", "", "F1", "", ""),
            ]);

        Assert.Empty(plan.Glazing);
        Assert.Equal(3, plan.RejectedRowCount);
        Assert.Equal(
            [(3, "Import_Err_GlazingOverlap"), (4, "Import_Err_GlazingNotABead"), (2, "Import_Err_GlazingSystemSkipped")],
            plan.Errors.Select(e => (e.Row, e.MessageKey)));

        // The same row 2, given alone, is accepted with its millimetre strings parsed to decimals.
        var good = CatalogImportValidator.Validate([], [], Snapshot, glazingRows: [new GlazingImportRow(2, "S70", "20", "26", "B1", "GI", "")]);
        Assert.Equal((20m, 26m, "GI"), (good.Glazing[0].FromMm, good.Glazing[0].ToMm, good.Glazing[0].InnerGasketCode));
    }
}
