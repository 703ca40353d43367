using RalraRa.Core.Common;
using RalraRa.Core.Payments;
using RalraRa.Core.Pricing;
using RalraRa.Core.Snapshots;

namespace RalraRa.Core.Orders;

/// <summary>An order: the header, its lines and their summary.</summary>
public class Order
{
    /// <summary>The stored length limit of <see cref="Number"/>.</summary>
    public const int NumberMaxLength = 32;

    public int Id { get; set; }
    public string Number { get; set; } = string.Empty;
    public DateOnly Date { get; set; }
    public int CustomerId { get; set; }
    public Customer Customer { get; set; } = null!;
    public OrderStatus Status { get; set; }
    public Currency Currency { get; set; }
    public string? Note { get; set; }
    public string? QuoteTerms { get; set; }
    public decimal MarkupPercent { get; set; }
    public decimal? AdvancePercent { get; set; }
    public int PaymentCounter { get; set; }
    public DiscountKind DiscountKind { get; set; }
    public decimal DiscountValue { get; set; }
    public bool IsPriceFrozen { get; set; }
    /// <summary>When the prices were fixed (confirmed).</summary>
    public DateTime? PriceFrozenAtUtc { get; set; }
    public DateTime? CompletedAtUtc { get; set; }
    public DateTime? CancelledAtUtc { get; set; }
    public bool FrozenVatEnabled { get; set; }
    public decimal FrozenVatRatePercent { get; set; }
    public bool FrozenLineTotals { get; set; }
    public VatMode FrozenVatMode { get; set; }
    /// <summary>The stored total, recalculated by <see cref="UpdateTotal"/>.</summary>
    public decimal TotalAmount { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public DateTime UpdatedAtUtc { get; set; }
    public OrderSnapshot? Snapshot { get; set; }
    public List<OrderItem> Items { get; set; } = [];
    public List<OrderExtra> Extras { get; set; } = [];

    public bool IsEditable => OrderStatusRules.IsEditable(Status);
    public IEnumerable<OrderItem> OrderedItems => Items.OrderBy(i => i.Position);
    /// <summary>The extras, of every position then the order's own, each ordered.</summary>
    public IEnumerable<OrderExtra> AllExtras => OrderedItems.SelectMany(i => i.OrderedExtras).Concat(Extras.OrderBy(e => e.Position));

    public bool IsEmpty => Items.Count == 0 && Extras.Count == 0;

    /// <summary>Every line the order sums, positions then the order's own.</summary>
    public IEnumerable<OrderLine> Lines => OrderedItems.Select(i => i.Line).Concat(AllExtras.Select(e => e.Line));

    public bool HasManualAmounts =>
        DiscountKind == DiscountKind.Fixed && DiscountValue != 0
        || Items.Any(i => i.IsPriceFixed)
        || AllExtras.Any(e => e is { IsPriceManual: true } or { IsQuantityManual: true });

    public bool HasManualValues =>
        Items.Any(i => i.IsPriceFixed) || AllExtras.Any(e => e.IsPriceManual || e.IsQuantityManual);

    public OrderTerms Terms => new(MarkupPercent, DiscountKind, DiscountValue);
    public decimal AdvancePercentOr(decimal companyDefault) => AdvancePercent ?? companyDefault;

    /// <summary>The VAT terms the order is summed with: the order's own once the prices are
    /// fixed, the company's while open.</summary>
    public VatTerms EffectiveVat(VatTerms current) => IsPriceFrozen
        ? new VatTerms(FrozenVatEnabled, FrozenVatRatePercent, FrozenVatMode)
        : current;

    /// <summary>The totals under the order's own terms and the current company VAT.</summary>
    public OrderTotals CalculateTotals(VatTerms currentVat) =>
        OrderTotalsCalculator.Calculate(Lines, Terms, EffectiveVat(currentVat), IsPriceFrozen && !FrozenLineTotals);

    /// <summary>The customer-facing prices under the order's markup. Changes nothing.</summary>
    public CustomerPrices CustomerPrices(OrderTotals totals) =>
        CustomerPriceCalculator.Calculate(Lines.ToList(), MarkupPercent, totals, OrderedItems.Select(i => i.LineMarkupOverridden).Concat(AllExtras.Select(_ => false)).ToList());

    /// <summary>Changes the currency of the order; the amounts the user typed in are
    /// converted at the current rates. Refused when such amounts exist and either currency
    /// has no rate. The same currency changes nothing.
    /// </summary>
    public bool ChangeCurrency(Currency target, CurrencyConverter rates)
    {
        ArgumentNullException.ThrowIfNull(rates);
        if (target == Currency) return true;
        // Without typed-in amounts everything is recalculated in the new currency, so no rate is
        // needed.
        if (HasManualAmounts)
        {
            if (!rates.HasRate(Currency) || !rates.HasRate(target))
                return false;
            if (DiscountKind == DiscountKind.Fixed)
                DiscountValue = Convert(DiscountValue);
            foreach (var item in Items)
            {
                if (item.FixedUnitPrice is { } price)
                    item.FixedUnitPrice = Convert(price);
            }
            foreach (var extra in AllExtras)
            {
                if (extra.IsPriceManual && extra.UnitPrice is { } charge)
                    extra.UnitPrice = Convert(charge);
                // A free extra keeps its cost as a typed amount, so that is converted too.
                if (extra.IsFree && extra.UnitCost is { } cost)
                    extra.UnitCost = Convert(cost);
            }
        }
        Currency = target;
        return true;

        decimal Convert(decimal amount) =>
            PriceRounding.Round(rates.Convert(new Money(amount, Currency), target).Amount);
    }

    /// <summary>Recalculates <see cref="TotalAmount"/> and returns the detail.</summary>
    public OrderTotals UpdateTotal(VatTerms currentVat)
    {
        var totals = CalculateTotals(currentVat);
        TotalAmount = totals.Total;
        return totals;
    }

    public OrderItem AddItem(OrderItem item)
    {
        ArgumentNullException.ThrowIfNull(item);
        // New items go after the highest position, not after the count, so a gap left in the
        // numbering is never reused.
        item.Position = Items.Count == 0 ? 1 : Items.Max(i => i.Position) + 1;
        Items.Add(item);
        return item;
    }

    public OrderItem DuplicateItem(OrderItem item)
    {
        // The copy is inserted right below the original; the items below move down one to make
        // room.
        var copy = item.CopyForNewOrder();
        foreach (var below in Items.Where(i => i.Position > item.Position))
            below.Position++;
        copy.Position = item.Position + 1;
        // The copy keeps the original's calculated prices and completeness, so it is priced
        // without a catalog run.
        copy.UnitMaterialPrice = item.UnitMaterialPrice;
        copy.UnitLabourPrice = item.UnitLabourPrice;
        copy.IsPriceComplete = item.IsPriceComplete;
        Items.Add(copy);
        return copy;
    }

    public void RemoveItem(OrderItem item)
    {
        Items.Remove(item);
        Renumber();
    }

    /// <summary>Moves the item by one position; false at the ends.</summary>
    public bool MoveItem(OrderItem item, int direction)
    {
        var ordered = OrderedItems.ToList();
        var index = ordered.IndexOf(item);
        // Only the sign of the direction counts: a move is always one step.
        var target = index + Math.Sign(direction);
        if (index < 0 || direction == 0 || target < 0 || target >= ordered.Count)
            return false;
        (ordered[index], ordered[target]) = (ordered[target], ordered[index]);
        // The whole order is renumbered, which also closes any gaps.
        for (var i = 0; i < ordered.Count; i++)
            ordered[i].Position = i + 1;
        return true;
    }

    public void Renumber()
    {
        var next = 1;
        // The list is taken first because the positions being sorted on change during the loop.
        foreach (var item in OrderedItems.ToList())
            item.Position = next++;
    }

    /// <summary>Applies a status change. A freezing change fixes the prices and the VAT
    /// terms and requires every line to be priced.</summary>
    public IReadOnlyList<ValidationError> ChangeStatus(OrderStatus target, VatTerms currentVat, DateTime nowUtc)
    {
        if (target == Status)
            return [];
        if (!OrderStatusRules.CanChange(Status, target))
            return [new ValidationError(nameof(Status), "Order_StatusChangeNotAllowed")];

        // Confirming checks empty orders, then unpriced positions by number, then unpriceable
        // extras by name; only the first failing check is reported.
        if (OrderStatusRules.Freezes(Status, target))
        {
            if (IsEmpty)
                return [new ValidationError(nameof(Status), "Order_ConfirmNoItems")];
            var incomplete = OrderedItems
                .Where(i => !i.HasSalePrice)
                .Select(i => i.Position)
                .ToList();
            if (incomplete.Count > 0)
                return [new ValidationError(nameof(Status), "Order_ConfirmIncompletePrice",
                    string.Join(", ", incomplete))];
            // An extra that could not be priced blocks the confirmation.
            var unpriceable = AllExtras.Where(e => !e.IsCalculated).Select(e => e.Name).ToList();
            if (unpriceable.Count > 0)
                return [new ValidationError(nameof(Status), "Order_ConfirmIncompleteExtras",
                    string.Join(", ", unpriceable))];

            // The company VAT is copied so later rate changes do not alter a confirmed order.
            IsPriceFrozen = true;
            PriceFrozenAtUtc = nowUtc;
            FrozenLineTotals = true;
            FrozenVatEnabled = currentVat.Enabled;
            FrozenVatRatePercent = currentVat.RatePercent;
            FrozenVatMode = currentVat.Mode;
        }
        else if (OrderStatusRules.Unfreezes(Status, target))
        {
            // Back to an editable Draft: the lines are priced once more.
            IsPriceFrozen = false;
            PriceFrozenAtUtc = null;
            FrozenLineTotals = false;
            // The snapshot belongs to the frozen prices and is dropped with them.
            Snapshot = null;
        }

        // The completion and cancellation times are set but never cleared by a later change.
        if (target == OrderStatus.Completed)
            CompletedAtUtc = nowUtc;
        else if (target == OrderStatus.Cancelled)
            CancelledAtUtc = nowUtc;

        Status = target;
        return [];
    }

    /// <summary>Reprices the positions of a Draft order. Returns
    /// false when the order is frozen (only the total is recalculated).</summary>
    public bool ApplyCatalogPrices(
        Func<OrderItem, OrderItemPrice?> price,
        VatTerms currentVat,
        Action<OrderExtra, IReadOnlyCollection<OrderItem>>? updateExtra = null)
    {
        ArgumentNullException.ThrowIfNull(price);
        // Extras are checked before the frozen case, so an order with extras and no updater throws
        // even when frozen.
        if (updateExtra is null && AllExtras.Any())
            throw new ArgumentNullException(nameof(updateExtra), "The order has additional lines.");
        if (IsPriceFrozen)
        {
            UpdateTotal(currentVat);
            return false;
        }
        foreach (var item in Items)
        {
            var result = price(item);
            item.UnitMaterialPrice = result?.UnitMaterial;
            item.UnitLabourPrice = result?.UnitLabour;
            // A position the pricer cannot handle ends unpriced and incomplete, which later blocks
            // confirmation.
            item.IsPriceComplete = result?.IsComplete ?? false;
            foreach (var extra in item.Extras)
                updateExtra!(extra, [item]);
        }
        foreach (var extra in Extras)
            updateExtra!(extra, Items);
        UpdateTotal(currentVat);
        return true;
    }

    /// <summary>A draft copied from this order: new number and date, NO prices.</summary>
    public Order CopyAsDraft(string number, DateOnly date, DateTime nowUtc) => new()
    {
        Number = number, Date = date, CustomerId = CustomerId, Customer = Customer, Status = OrderStatus.Draft,
        Currency = Currency, Note = Note, QuoteTerms = QuoteTerms,
        MarkupPercent = MarkupPercent, AdvancePercent = AdvancePercent,
        DiscountKind = DiscountKind, DiscountValue = DiscountValue,
        CreatedAtUtc = nowUtc, UpdatedAtUtc = nowUtc,
        Items = OrderedItems.Select(i => i.CopyForNewOrder()).ToList(),
        Extras = Extras.OrderBy(e => e.Position).Select(e => e.Copy()).ToList()
    };

    /// <summary>The header fields that can be bad by themselves; the lines validate
    /// themselves. The currency is not among them: a stored one is always valid.</summary>
    public IReadOnlyList<ValidationError> ValidateTerms()
    {
        var errors = new List<ValidationError>();
        // Markup may be 0 to 1000 percent; a percent discount 0 to 100; a fixed discount any
        // amount from zero up.
        if (MarkupPercent is < 0 or > OrderTotalsCalculator.MaxMarkupPercent)
            errors.Add(new ValidationError(nameof(MarkupPercent), "Validation_Range", 0, OrderTotalsCalculator.MaxMarkupPercent));
        if (DiscountKind == DiscountKind.Percent && DiscountValue is < 0 or > 100)
            errors.Add(new ValidationError(nameof(DiscountValue), "Validation_Range", 0, 100));
        else if (DiscountKind == DiscountKind.Fixed && DiscountValue < 0)
            errors.Add(new ValidationError(nameof(DiscountValue), "Validation_NotNegative"));
        errors.AddRange(PaymentRules.ValidateAdvancePercent(AdvancePercent, nameof(AdvancePercent)));
        return errors;
    }
}
