using RalraRa.Core.Constructions;
using RalraRa.Core.Cutting;
using RalraRa.Data.Services;

namespace RalraRa.Tests.Data;

public class CatalogRenameTests
{
    [Fact]
    public async Task Renaming_a_material_renames_the_offcuts_that_carry_its_code()
    {
        using var data = new DataTestDatabase();
        using (var db = data.Open())
        {
            // As the catalog tab saves a renamed reinforcement and a renamed colour.
            await MaterialUsageService.RenameAsync(db, MaterialKind.Reinforcement, "R-PVC-35", "R-PVC-36");
            await MaterialUsageService.RenameAsync(db, MaterialKind.Color, "RAL 9016", "RAL 9016-W");
            await db.SaveChangesAsync();
        }

        using var after = data.Open();
        var offcuts = after.Offcuts.ToList();
        Assert.Equal("R-PVC-36", offcuts.Single(o => o.Kind == CutMaterialKind.Reinforcement).Code);
        Assert.All(offcuts.Where(o => o.Kind == CutMaterialKind.Profile), o => Assert.Equal("RAL 9016-W", o.ColorCode));
    }
}
