/*
 * Drives OrderService through repeated edit cycles on one order. Two windows are added, then the
 * order is read, edited in memory (a position duplicated and moved, extras added to an item and to
 * the order) and saved. It is then read again, edited and saved once more. Each check uses a fresh
 * GetAsync result, and the final row counts come from a separate context, so a save that inserted
 * duplicates instead of updating would show.
 */
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;
using RalraRa.Data.Services;

namespace RalraRa.Tests.Data;

/// <summary>The order detail's edits as its view model makes them: read the order, change it, save it, read it again.</summary>
public class OrderDetailTests
{
    [Fact]
    public async Task Positions_and_extras_edited_on_the_order_are_saved_and_read_back()
    {
        using var data = new DataTestDatabase();
        var orders = data.Get<OrderService>();
        var customerId = await data.Get<CustomerService>().SaveAsync(new Customer { Name = "Nino" });
        var created = await orders.CreateAsync(customerId);
        await orders.AddItemAsync(created.Id, DataTestDatabase.Window(ConstructionTemplate.SingleSashWindow));
        await orders.AddItemAsync(created.Id, DataTestDatabase.Window(ConstructionTemplate.DoubleSashWindow));

        var order = (await orders.GetAsync(created.Id))!;
        var first = order.OrderedItems.First();
        order.DuplicateItem(first);
        // The read-back below shows that the duplicate sits right after the original, so Last is
        // the double-sash window, and moving it up one place gives single, double, single.
        Assert.True(order.MoveItem(order.OrderedItems.Last(), -1));
        first.Extras.Add(Free("Sill", 1, 20m));
        order.Extras.Add(Free("Delivery", 1, 50m));
        order.Extras.Add(Free("Mounting", 2, 30m));
        Assert.Empty(await orders.SaveAsync(order));

        order = (await orders.GetAsync(created.Id))!;
        Assert.Equal(["SingleSashWindow", "DoubleSashWindow", "SingleSashWindow"], order.OrderedItems.Select(i => i.Name));
        Assert.Equal(["Sill", "Delivery", "Mounting"], order.AllExtras.Select(e => e.Name));
        // 130 is 20 (sill) + 50 (delivery) + 2 × 30 (mounting), so the item Totals summed here do
        // not include the item's own extra.
        Assert.Equal(order.Items.Sum(i => i.Total) + 130m, order.TotalAmount);

        // Saved again unchanged, then with one extra moved, one deleted and the copy deleted: nothing doubles.
        Assert.Empty(await orders.SaveAsync(order));
        order = (await orders.GetAsync(created.Id))!;
        // Mounting moves ahead of Delivery; with Sill cleared and the copy removed, the expected
        // result is Mounting, Delivery and positions 1, 2.
        Assert.True(OrderExtra.Move(order.Extras, order.Extras.Single(e => e.Name == "Mounting"), -1));
        order.OrderedItems.First().Extras.Clear();
        order.RemoveItem(order.OrderedItems.Last());
        Assert.Empty(await orders.SaveAsync(order));

        order = (await orders.GetAsync(created.Id))!;
        Assert.Equal(["Mounting", "Delivery"], order.AllExtras.Select(e => e.Name));
        Assert.Equal([1, 2], order.OrderedItems.Select(i => i.Position));
        using var db = data.Open();
        // Two extras and two items remain in the tables, so the saves updated rows in place and
        // the removals deleted theirs.
        Assert.Equal((2, 2), (db.OrderExtras.Count(), db.OrderItems.Count()));
    }

    /// <summary>
    /// Builds an extra with both manual flags set, so the given quantity and unit price stand as
    /// entered.
    /// </summary>
    private static OrderExtra Free(string name, decimal quantity, decimal price) => new()
    {
        Name = name, Quantity = quantity, UnitPrice = price, IsQuantityManual = true, IsPriceManual = true,
    };
}
