/*
 * Tests order totals, status changes and price freezing. Draft builds an order with a 10 % markup,
 * a 5 % discount and two items. UpdateTotal and CalculateTotals apply markup, discount and VAT in
 * that order. Confirming freezes the VAT, so later company terms do not change the order. The
 * frozen catalog tests take a snapshot and let OrderCatalog compare it with a changed live
 * catalog.
 */
using RalraRa.Core.Orders;
using RalraRa.Core.Pricing;
using RalraRa.Core.Snapshots;

namespace RalraRa.Tests.Core;

/// <summary>Order totals with markup, discount and VAT; the status rules; the frozen catalog.</summary>
public class OrderTests
{
    /// <summary>
    /// VAT on, 18 %, added on top of the net.
    /// </summary>
    private static readonly VatTerms Vat18 = new(true, 18m, VatMode.AddedOnTop);

    /// <summary>
    /// The window costs 100 material plus 20 labour per unit, twice. A plain 80 line is added. The
    /// priced flag marks the window as priced or not.
    /// </summary>
    private static Order Draft(bool priced = true)
    {
        var order = new Order { Number = "A1", MarkupPercent = 10m, DiscountKind = DiscountKind.Percent, DiscountValue = 5m };
        var window = new OrderItem { Quantity = 2, UnitMaterialPrice = 100m, UnitLabourPrice = 20m, IsPriceComplete = priced };
        window.SetConstruction(CoreCatalog.Window());
        order.AddItem(window);
        order.AddItem(new OrderItem { Quantity = 1, UnitMaterialPrice = 80m, IsPriceComplete = true });
        return order;
    }

    [Fact]
    public void Totals_apply_markup_then_discount_then_vat()
    {
        var order = Draft();
        var totals = order.UpdateTotal(Vat18);
        // 2 × 120 + 80 = 320; +10 % per line = 352; −5 % = 334.40; +18 % VAT = 60.19.
        Assert.Equal((320m, 352m, 17.60m, 334.40m, 60.19m, 394.59m),
            (totals.Subtotal, totals.AfterMarkup, totals.Discount, totals.Net, totals.VatAmount, totals.Total));
        Assert.Equal(394.59m, order.TotalAmount);
        // The customer prices carry the markup and add up to the marked-up sum.
        Assert.Equal(totals.AfterMarkup, order.CustomerPrices(totals).Subtotal);
    }

    [Fact]
    public void Vat_included_is_taken_out_and_a_fixed_discount_never_goes_below_zero()
    {
        var order = Draft();
        var included = order.CalculateTotals(new VatTerms(true, 18m, VatMode.IncludedInPrice));
        // With VAT included, 334.40 × 18 / 118 ≈ 51.01 is taken out, and the total stays the net.
        Assert.Equal((51.01m, 334.40m), (included.VatAmount, included.Total));

        order.DiscountKind = DiscountKind.Fixed;
        order.DiscountValue = 1000m;
        var totals = order.CalculateTotals(Vat18);
        // A fixed discount of 1000 is capped at the 352 after markup, so net and total stop at
        // zero.
        Assert.Equal((352m, 0m, 0m), (totals.Discount, totals.Net, totals.Total));
    }

    [Fact]
    public void Confirming_needs_priced_positions_and_freezes_the_vat()
    {
        var now = new DateTime(2025, 3, 1, 10, 0, 0, DateTimeKind.Utc);
        var unpriced = Draft(priced: false);
        // Confirmation is refused with the count of unpriced positions, "1", and the order stays a
        // draft.
        var refused = Assert.Single(unpriced.ChangeStatus(OrderStatus.Confirmed, Vat18, now));
        Assert.Equal(("Order_ConfirmIncompletePrice", "1"), (refused.MessageKey, (string)refused.Args[0]));
        Assert.Equal(OrderStatus.Draft, unpriced.Status);

        var order = Draft();
        Assert.Empty(order.ChangeStatus(OrderStatus.Confirmed, Vat18, now));
        Assert.True(order.IsPriceFrozen);
        Assert.False(order.IsEditable);
        // A later change of the company VAT does not reach the confirmed order.
        Assert.Equal(Vat18, order.EffectiveVat(VatTerms.Off));
        // Even with VAT off passed in, the total keeps the frozen 18 % and stays at 394.59.
        Assert.Equal(394.59m, order.UpdateTotal(VatTerms.Off).Total);

        // Confirmed may move to InProduction. InProduction may not go back to Draft but may
        // complete, which stamps the given time.
        Assert.Empty(order.ChangeStatus(OrderStatus.InProduction, Vat18, now));
        Assert.Equal("Order_StatusChangeNotAllowed", Assert.Single(order.ChangeStatus(OrderStatus.Draft, Vat18, now)).MessageKey);
        Assert.Empty(order.ChangeStatus(OrderStatus.Completed, Vat18, now));
        Assert.Equal(now, order.CompletedAtUtc);
    }

    [Fact]
    public void Back_to_draft_unfreezes_and_drops_the_snapshot()
    {
        var order = Draft();
        order.ChangeStatus(OrderStatus.Confirmed, Vat18, DateTime.UtcNow);
        order.Snapshot = new OrderSnapshot();
        // Going back from Confirmed to Draft is allowed, unlike from InProduction.
        Assert.Empty(order.ChangeStatus(OrderStatus.Draft, Vat18, DateTime.UtcNow));
        Assert.False(order.IsPriceFrozen);
        Assert.Null(order.Snapshot);
        // Once unfrozen, the order falls back to the VAT terms passed in.
        Assert.Equal(VatTerms.Off, order.EffectiveVat(VatTerms.Off));
    }

    [Fact]
    public void A_frozen_order_is_calculated_with_its_snapshot_until_refreshed()
    {
        var catalog = CoreCatalog.Build();
        var order = Draft();
        // Frozen without a snapshot, the order cannot be calculated and reports
        // Order_SnapshotMissing.
        order.IsPriceFrozen = true;
        Assert.Equal("Order_SnapshotMissing", OrderCatalog.For(order, catalog).Problem?.MessageKey);

        // TryTake can return null, hence the NotNull check.
        order.Snapshot = OrderSnapshot.TryTake(order, catalog, SnapshotOrigin.Confirmation, DateTime.UtcNow);
        Assert.NotNull(order.Snapshot);
        Assert.False(OrderCatalog.For(order, catalog).IsOutdated);

        // The catalog's frame grows wider: the order keeps its frozen 60 mm frame.
        var wider = CoreCatalog.Build(s => s.Profiles.Single(p => p.Code == "F1").FaceWidthMm = 70m);
        var frozen = OrderCatalog.For(order, wider);
        Assert.Null(frozen.Problem);
        Assert.Equal(60m, frozen.Catalog.FindSystem("S70")!.Profiles.Single(p => p.Code == "F1").FaceWidthMm);
        Assert.True(frozen.IsOutdated);
        // Every change belongs to position 1, the window. The second item has no construction to
        // compare.
        Assert.All(frozen.Changes, c => Assert.Equal(1, c.Position));
        Assert.Contains(frozen.Changes, c => c.Kind == CalculationChangeKind.Line);

        // A corrupt snapshot reports Order_SnapshotUnreadable, and the window position gets one
        // reason from PositionCheck.
        order.Snapshot.Json = "{ broken";
        Assert.Equal("Order_SnapshotUnreadable", OrderCatalog.For(order, wider).Problem?.MessageKey);
        Assert.Single(PositionCheck.Reasons(order.Items[0], OrderCatalog.For(order, wider)));
    }
}
