/*
 * Checks MaterialUsageService against a fresh seeded database in two ways. RenameAsync changes a
 * reinforcement code and a colour code, and the offcuts that carry them must follow.
 * FindOrdersAsync must report only the orders whose constructions use a given colour. The rename
 * test writes on one plain context from Open and reads back through a second one, so the checks
 * see what reached the database file rather than entities still tracked in memory.
 */
using RalraRa.Core.Constructions;
using RalraRa.Core.Cutting;
using RalraRa.Core.Orders;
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
            // The renames are saved on the same context before it is disposed, because the checks
            // below read them through a new context.
            await db.SaveChangesAsync();
        }

        using var after = data.Open();
        var offcuts = after.Offcuts.ToList();
        // Single: the seeded offcuts hold exactly one reinforcement piece, and it must now carry
        // the new code.
        Assert.Equal("R-PVC-36", offcuts.Single(o => o.Kind == CutMaterialKind.Reinforcement).Code);
        Assert.All(offcuts.Where(o => o.Kind == CutMaterialKind.Profile), o => Assert.Equal("RAL 9016-W", o.ColorCode));
    }

    [Fact]
    public async Task The_order_use_lookup_returns_only_the_orders_whose_constructions_use_the_material()
    {
        using var data = new DataTestDatabase();
        var orders = data.Get<OrderService>();
        var customerId = await data.Get<CustomerService>().SaveAsync(new Customer { Name = "Nino" });
        var white = await orders.CreateAsync(customerId);
        await orders.AddItemAsync(white.Id, DataTestDatabase.Window());
        var anthracite = await orders.CreateAsync(customerId);
        await orders.AddItemAsync(anthracite.Id, DataTestDatabase.Window(colorCode: "RAL 7016"));

        // As the colour editor asks before a colour is edited or deleted.
        var uses = await new MaterialUsageService(data.Db).FindOrdersAsync(MaterialKind.Color, "RAL 9016");

        // The second order's window has a different colour code, so only the first order's id
        // should come back, and only once.
        Assert.Equal([white.Id], uses.Select(u => u.OrderId));
    }
}
