/*
 * Runs each data service the way its screen uses it, against a fresh seeded database per test:
 * customers, orders, payments, cutting plans, catalog import and the profit report. NewOrderAsync
 * creates a customer and adds demo windows. ConfirmedOrderAsync also moves the order to Confirmed,
 * passing the pins FindPinsAsync reports. Results are read back through the services' list and get
 * methods or through a plain context from Open.
 */
using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Catalog;
using RalraRa.Core.Catalog.Import;
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Core.Pricing;
using RalraRa.Core.Profit;
using RalraRa.Data.Services;

namespace RalraRa.Tests.Data;

public class ServiceJobTests
{
    /// <summary>
    /// Read from the local clock once, so payment dates and the report year agree within a run.
    /// </summary>
    private static readonly DateOnly Today = DateOnly.FromDateTime(DateTime.Now);

    [Fact]
    public async Task Customers_are_added_edited_and_deleted_only_without_orders()
    {
        using var data = new DataTestDatabase();
        var customers = data.Get<CustomerService>();

        var id = await customers.SaveAsync(new Customer { Name = "  Nino  ", Phone = "  " });
        // Saving with an existing Id updates that customer and returns the same id instead of
        // adding one.
        Assert.Equal(id, await customers.SaveAsync(new Customer { Id = id, Name = "Nino B.", Phone = "555" }));
        var order = await data.Get<OrderService>().CreateAsync(id);

        var listed = Assert.Single(await customers.ListAsync());
        Assert.Equal(("Nino B.", "555", 1), (listed.Customer.Name, listed.Customer.Phone, listed.OrderCount));
        // Delete refuses while the customer has an order and succeeds once the order is gone.
        Assert.False(await customers.DeleteAsync(id));
        Assert.True(await data.Get<OrderService>().DeleteAsync(order.Id));
        Assert.True(await customers.DeleteAsync(id));
        Assert.Empty(await customers.ListAsync());
    }

    [Fact]
    public async Task Orders_are_created_priced_copied_and_deleted()
    {
        using var data = new DataTestDatabase();
        var orders = data.Get<OrderService>();
        var order = await NewOrderAsync(data, (ConstructionTemplate.SingleSashWindow, 2), (ConstructionTemplate.DoubleSashWindow, 1));
        var stored = (await orders.GetAsync(order.Id))!;

        // Positions are numbered from 1, in the order the items were added.
        Assert.Equal([1, 2], stored.OrderedItems.Select(i => i.Position));
        Assert.All(stored.Items, i => Assert.True(i.IsPriceComplete && i.UnitPrice > 0));
        Assert.Equal(stored.Items.Sum(i => i.Total), stored.TotalAmount);

        var copyId = await orders.CopyAsync(order.Id);
        var list = await orders.ListAsync();
        var copy = list.Single(o => o.Id == copyId);
        Assert.NotEqual(order.Number, copy.Number);
        // The copy gets its own number but the same two items and total, and starts as a draft.
        Assert.Equal((2, stored.TotalAmount, OrderStatus.Draft), (copy.ItemCount, copy.Total, copy.Status));

        Assert.True(await orders.DeleteAsync(copyId));
        Assert.Equal([order.Id], (await orders.ListAsync()).Select(o => o.Id));
        using var db = data.Open();
        // Only the original's two items remain, so deleting the copy also removed its items.
        Assert.Equal(2, db.OrderItems.Count());
    }

    [Fact]
    public async Task Payments_are_added_voided_and_deleted_with_the_balance()
    {
        using var data = new DataTestDatabase();
        var payments = data.Get<PaymentService>();
        var order = await NewOrderAsync(data, (ConstructionTemplate.SingleSashWindow, 1));
        // A local factory for a cash payment of the given amount, dated today, in the order's
        // currency.
        PaymentInput Pay(decimal amount) => new(Today, amount, order.Currency, null, PaymentMethod.Cash, true, null);

        var first = await payments.AddAsync(order.Id, Pay(100m));
        var second = await payments.AddAsync(order.Id, Pay(50m));
        // Payment numbers count per order, starting at 1.
        Assert.Equal([1, 2], new[] { first.Payment!.Number, second.Payment!.Number });
        // A zero amount is reported through Succeeded being false, not through an exception.
        Assert.False((await payments.AddAsync(order.Id, Pay(0m))).Succeeded);
        Assert.Equal((150m, 2), await PaidAsync(data, order.Id));

        await payments.MarkPrintedAsync(first.Payment.Id);
        // Once a payment is marked printed, DeleteAsync returns problems, but VoidAsync then
        // succeeds with none.
        Assert.NotEmpty(await payments.DeleteAsync(first.Payment.Id));
        Assert.Empty(await payments.VoidAsync(first.Payment.Id, "entered twice"));
        // Voiding removes the 100 from the paid sum (150 - 100 = 50) but the count stays 2, so a
        // voided payment is still counted.
        Assert.Equal((50m, 2), await PaidAsync(data, order.Id));
        var receipt = (await payments.ReceiptAsync(second.Payment.Id))!;
        // The receipt number is the order number and the payment number joined by a slash;
        // BalanceAfter already reflects the void.
        Assert.Equal(($"{order.Number}/2", 50m), (receipt.ReceiptNumber, receipt.BalanceAfter.Paid));

        Assert.Empty(await payments.DeleteAsync(second.Payment.Id));
        // The unprinted payment is deleted outright: paid falls to 0 and the count to 1, the
        // voided one.
        Assert.Equal((0m, 1), await PaidAsync(data, order.Id));
        // A voided payment still keeps the order from being deleted.
        Assert.False(await data.Get<OrderService>().DeleteAsync(order.Id));
    }

    [Fact]
    public async Task A_cutting_plan_runs_and_its_confirmation_uses_and_stores_offcuts()
    {
        using var data = new DataTestDatabase();
        var cutting = data.Get<CuttingService>();
        var order = await ConfirmedOrderAsync(data);
        List<int> demoOffcuts;
        // The seeded offcut ids, read before planning, separate demo stock from the offcuts the
        // confirmation adds.
        using (var db = data.Open()) demoOffcuts = [.. db.Offcuts.Select(o => o.Id)];

        var board = Assert.Single(await cutting.ListOrdersAsync());
        // The confirmed order is the only one on the board and has no confirmed cut yet.
        Assert.Equal((order.Id, 3, false), (board.Id, board.PieceCount, board.HasConfirmedCut));
        var result = await cutting.PlanAsync([order.Id]);
        Assert.Empty(result.Failures);
        Assert.NotEmpty(result.Plan.Groups);
        var used = result.Plan.UsedOffcuts.Select(o => o.Id).ToList();
        Assert.NotEmpty(used);

        // Confirmation moves the order into production, records a run with its number, removes the
        // used offcuts and stores the new ones tagged with the source order number.
        Assert.Empty(await cutting.ConfirmAsync(result));
        Assert.True(Assert.Single(await cutting.ListOrdersAsync()).HasConfirmedCut);
        using var after = data.Open();
        Assert.Equal(OrderStatus.InProduction, after.Orders.Single().Status);
        Assert.Equal(order.Number, after.CuttingRuns.Single().OrderNumbers);
        var offcuts = after.Offcuts.ToList();
        Assert.DoesNotContain(offcuts, o => used.Contains(o.Id));
        Assert.Equal(result.Plan.NewOffcuts.Count(), offcuts.Count(o => !demoOffcuts.Contains(o.Id)));
        Assert.All(offcuts.Where(o => !demoOffcuts.Contains(o.Id)), o => Assert.Equal(order.Number, o.SourceOrderNumber));
        // The same plan again finds its offcuts gone and writes nothing.
        Assert.NotEmpty(await cutting.ConfirmAsync(result));
    }

    [Fact]
    public async Task A_cutting_plan_takes_the_workshop_settings_of_the_system_in_the_catalog()
    {
        using var data = new DataTestDatabase();
        using (var db = data.Open())
        {
            var system = db.ProfileSystems.Single(s => s.Code == "DEMO-PVC70");
            (system.SawKerfMm, system.BarEndTrimMm, system.MinReusableOffcutMm, system.StockBarLengths) = (6m, 25m, 800m, "6500");
            db.SaveChanges();
        }
        var order = await ConfirmedOrderAsync(data);

        var result = await data.Get<CuttingService>().PlanAsync([order.Id]);
        // The settings are checked on the group of frame profile P70-F; the stored string "6500"
        // must come back as the single stock length 6500.
        var frame = result.Plan.Groups.Single(g => g.Key.Code == "P70-F").Settings;
        Assert.Equal((6m, 25m, 800m), (frame.SawKerfMm, frame.BarEndTrimMm, frame.MinReusableOffcutMm));
        Assert.Equal([6500m], frame.StockLengthsMm);
    }

    [Fact]
    public async Task A_catalog_workbook_s_rows_are_imported()
    {
        using var data = new DataTestDatabase();
        var import = data.Get<CatalogImportService>();
        ProfileImportRow[] profiles =
        [
            new(2, "DEMO-PVC70", "P70-F2", "Frame 70 slim", "Frame", "62", "70", "1.2", "13.9", "GEL", "PerMetre", "R-PVC-35"),
            new(3, "DEMO-PVC70", "P70-S", "Sash 70", "Sash", "77", "70", "1.35", "17.10", "GEL", "PerMetre", "R-PVC-35"),
        ];
        PriceImportRow[] prices = [new(2, "Glass", "", "G-4-16-4", "48.5", "GEL", "")];

        // Validation runs against a snapshot of the current catalog, and ApplyAsync is called only
        // once it reports no errors.
        var plan = CatalogImportValidator.Validate(profiles, prices, await import.LoadSnapshotAsync());
        Assert.Empty(plan.Errors);
        var result = await import.ApplyAsync(plan);

        // Three rows go in: a new frame profile, a repriced existing sash and a repriced glass.
        Assert.Equal(new CatalogImportResult(1, 1, 1), result);
        using var db = data.Open();
        var frames = db.Profiles.Where(p => p.ProfileSystem.Code == "DEMO-PVC70" && p.Role == ProfileRole.Frame).ToList();
        // The new frame joins the system; the existing default stays the default.
        Assert.Equal(["P70-F"], frames.Where(p => p.IsDefault).Select(p => p.Code));
        Assert.Equal(13.9m, frames.Single(p => p.Code == "P70-F2").Price.Amount);
        Assert.Equal(17.10m, db.Profiles.Single(p => p.Code == "P70-S").Price.Amount);
        Assert.Equal(48.5m, db.Glass.Single(g => g.Code == "G-4-16-4").PricePerM2.Amount);
    }

    [Fact]
    public async Task The_profit_report_shows_confirmed_orders_with_their_payments()
    {
        using var data = new DataTestDatabase();
        var order = await ConfirmedOrderAsync(data);
        await NewOrderAsync(data, (ConstructionTemplate.SingleSashWindow, 1));
        await data.Get<PaymentService>().AddAsync(order.Id,
            new PaymentInput(Today, 100m, order.Currency, null, PaymentMethod.Transfer, true, null));

        var report = await data.Get<ProfitReportService>().CalculateAsync(
            ReportPeriod.Year(Today.Year), ProfitDateBasis.Confirmed);

        // Only the confirmed order appears; the draft from NewOrderAsync is left out of a report
        // on the Confirmed basis.
        var row = Assert.Single(report.Orders);
        var total = (await data.Get<OrderService>().GetAsync(order.Id))!.TotalAmount;
        Assert.Equal((order.Number, total), (row.Number, row.Total.Sale));
        Assert.True(row.Total.Cost is > 0m);
        Assert.Equal(100m, Assert.Single(report.Payments).Payment.Amount);
        var debt = Assert.Single(report.Debts);
        // The remaining debt is the order total less the single payment of 100.
        Assert.Equal(total - 100m, debt.Remaining);
    }

    /// <summary>
    /// Each tuple becomes one order item of that template and quantity, all on one new order for
    /// one new customer.
    /// </summary>
    private static async Task<Order> NewOrderAsync(DataTestDatabase data, params (ConstructionTemplate Template, int Quantity)[] windows)
    {
        var orders = data.Get<OrderService>();
        var customerId = await data.Get<CustomerService>().SaveAsync(new Customer { Name = "Nino" });
        var order = await orders.CreateAsync(customerId);
        foreach (var (template, quantity) in windows)
            await orders.AddItemAsync(order.Id, DataTestDatabase.Window(template, quantity));
        return order;
    }

    /// <summary>An order confirmed as the order screen confirms it: the pins it shows, then the status.</summary>
    private static async Task<Order> ConfirmedOrderAsync(DataTestDatabase data)
    {
        var orders = data.Get<OrderService>();
        var order = await NewOrderAsync(data, (ConstructionTemplate.SingleSashWindow, 3));
        // ChangeStatusAsync returns a list of problems, and an empty one means the order is
        // confirmed; the pins are fetched first and handed back unchanged.
        Assert.Empty(await orders.ChangeStatusAsync(order.Id, OrderStatus.Confirmed, await orders.FindPinsAsync(order.Id)));
        return order;
    }

    private static async Task<(decimal Paid, int Count)> PaidAsync(DataTestDatabase data, int orderId)
    {
        // Paid and PaymentCount come from the order list summary rather than from the payments
        // table.
        var summary = (await data.Get<OrderService>().ListAsync()).Single(o => o.Id == orderId);
        return (summary.Paid, summary.PaymentCount);
    }
}
