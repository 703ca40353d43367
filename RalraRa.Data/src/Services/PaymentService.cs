using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;

namespace RalraRa.Data.Services;

/// <summary>Platba — záloha či doplatek k objednávce. Částky se zapisují v měně objednávky;
/// zápis, úprava, smazání i zrušení se řídí pravidly plateb a stavem objednávky.</summary>
public sealed class PaymentService
{
    private readonly IDbContextFactory<RalraRaDbContext> _dbFactory;

    public PaymentService(IDbContextFactory<RalraRaDbContext> dbFactory)
    {
        _dbFactory = dbFactory;
        UtcNow = () => DateTime.UtcNow;
    }

    /// <summary>Hodiny pro audit — v produkci skutečný okamžik, v testech řízený.</summary>
    public Func<DateTime> UtcNow { get; init; }

    /// <summary>Dnešní den provozovny — pro datum zrušení platby.</summary>
    private DateOnly Today => DateOnly.FromDateTime(UtcNow().ToLocalTime());

    /// <summary>Platby objednávky v pořadí zadání.</summary>
    public async Task<IReadOnlyList<OrderPayment>> ListAsync(int orderId, CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        return await db.OrderPayments.AsNoTracking()
            .Where(p => p.OrderId == orderId)
            .OrderBy(p => p.Number)
            .ToListAsync(cancellationToken);
    }

    /// <summary>Procento zálohy z uloženého nastavení firmy; bez nastavení 50 %.</summary>
    public async Task<decimal> DefaultAdvancePercentAsync(CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        var settings = await db.CompanySettings.AsNoTracking().FirstOrDefaultAsync(cancellationToken);

        return settings?.DefaultAdvancePercent ?? CompanySettings.DefaultAdvance;
    }

    /// <summary>Zapíše novou platbu k objednávce; při chybách vrátí jen jejich seznam.</summary>
    public async Task<PaymentResult> AddAsync(int orderId, PaymentInput input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);

        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        // SingleAsync throws when the order does not exist, so an unknown orderId fails loudly
        // instead of returning validation errors.
        var order = await db.Orders.SingleAsync(o => o.Id == orderId, cancellationToken);

        // Input errors and status rules are gathered together so the caller gets every problem at
        // once; nothing is written unless the list is empty.
        IReadOnlyList<ValidationError> errors =
            [.. input.Validate(order.Currency), .. PaymentRules.CanWrite(order.Status, input.Amount)];

        if (errors.Count > 0)
        {
            return new PaymentResult(null, errors);
        }

        var now = UtcNow();
        // The order is tracked, so incrementing PaymentCounter here is saved in the same
        // SaveChangesAsync as the new payment, keeping the per-order number and the counter in
        // step. With a counter of 3, this payment gets number 4 and the counter becomes 4.
        var payment = new OrderPayment
        {
            OrderId = orderId,
            Number = ++order.PaymentCounter,
            CreatedAtUtc = now,
            UpdatedAtUtc = now,
        };
        // Apply runs after the key fields are set and receives the order currency, so amounts are
        // stored in the order's currency.
        payment.Apply(input, order.Currency);
        db.OrderPayments.Add(payment);
        await db.SaveChangesAsync(cancellationToken);

        return new PaymentResult(payment, Array.Empty<ValidationError>());
    }

    /// <summary>Upraví existující platbu; při chybách vrátí jen jejich seznam.</summary>
    public async Task<PaymentResult> UpdateAsync(int paymentId, PaymentInput input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);

        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        var payment = await db.OrderPayments.SingleAsync(p => p.Id == paymentId, cancellationToken);
        // The order is only read here; it is loaded untracked so the save below writes only the
        // payment.
        var order = await db.Orders.AsNoTracking()
            .SingleAsync(o => o.Id == payment.OrderId, cancellationToken);

        // CanChange comes first, so the rules on the stored payment are reported before any errors
        // in the new input.
        IReadOnlyList<ValidationError> errors =
        [
            .. PaymentRules.CanChange(payment),
            .. input.Validate(order.Currency),
            .. PaymentRules.CanWrite(order.Status, input.Amount),
        ];

        if (errors.Count > 0)
        {
            return new PaymentResult(null, errors);
        }

        payment.Apply(input, order.Currency);
        // Only a successful edit moves UpdatedAtUtc; CreatedAtUtc and Number stay as they were
        // when the payment was added.
        payment.UpdatedAtUtc = UtcNow();
        await db.SaveChangesAsync(cancellationToken);

        return new PaymentResult(payment, Array.Empty<ValidationError>());
    }

    /// <summary>Smaže platbu, pokud to pravidla dovolí; neexistující platba není chyba.</summary>
    public async Task<IReadOnlyList<ValidationError>> DeleteAsync(int paymentId, CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        // A missing payment returns an empty list, so repeating a delete behaves like a successful
        // one.
        var payment = await db.OrderPayments.SingleOrDefaultAsync(p => p.Id == paymentId, cancellationToken);

        if (payment is null)
        {
            return Array.Empty<ValidationError>();
        }

        var errors = PaymentRules.CanDelete(payment);

        if (errors.Count > 0)
        {
            return errors;
        }

        db.OrderPayments.Remove(payment);
        await db.SaveChangesAsync(cancellationToken);

        return Array.Empty<ValidationError>();
    }

    /// <summary>Zruší platbu s uvedeným důvodem, pokud to pravidla dovolí.</summary>
    public async Task<IReadOnlyList<ValidationError>> VoidAsync(int paymentId, string reason, CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        // Unlike delete, voiding an unknown payment throws, because a void has to record a reason
        // against an existing row.
        var payment = await db.OrderPayments.SingleAsync(p => p.Id == paymentId, cancellationToken);

        var errors = PaymentRules.CanVoid(payment, reason);

        if (errors.Count > 0)
        {
            return errors;
        }

        // The void date is the local business day, while the audit timestamp stays in UTC.
        PaymentRules.Void(payment, reason, Today, UtcNow());
        await db.SaveChangesAsync(cancellationToken);

        return Array.Empty<ValidationError>();
    }

    /// <summary>Doklad platby s výpočtem objednávky a složením bilance (vše v měně objednávky).</summary>
    public async Task<PaymentReceipt?> ReceiptAsync(int paymentId, CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        var payment = await db.OrderPayments.AsNoTracking()
            .SingleOrDefaultAsync(p => p.Id == paymentId, cancellationToken);

        if (payment is null)
        {
            return null;
        }

        var order = await db.Orders.AsNoTracking()
            .Include(o => o.Customer)
            .Include(o => o.Items)
            .Include(o => o.Snapshot)
            .SingleAsync(o => o.Id == payment.OrderId, cancellationToken);

        (await PricingData.LoadAsync(db, cancellationToken)).Reprice(order);

        // platby objednávky až k téhle včetně
        var upTo = await db.OrderPayments.AsNoTracking()
            .Where(p => p.OrderId == payment.OrderId && p.Number <= payment.Number)
            .ToListAsync(cancellationToken);

        return new PaymentReceipt(payment, order, PaymentBalance.Of(order, upTo));
    }

    /// <summary>Zaznamená první vytištění platby.</summary>
    public async Task MarkPrintedAsync(int paymentId, CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        var payment = await db.OrderPayments.SingleAsync(p => p.Id == paymentId, cancellationToken);

        // Only the first print is recorded; later calls change nothing and skip the save.
        if (payment.PrintedAtUtc is null)
        {
            payment.PrintedAtUtc = UtcNow();
            await db.SaveChangesAsync(cancellationToken);
        }
    }

    /// <summary>Platby všech objednávek v období (podle data platby, vč. zrušených — ke každé
    /// stav objednávky).</summary>
    public async Task<IReadOnlyList<PaymentReportRow>> ListPeriodAsync(
        DateOnly from, DateOnly to, CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        // Both bounds are inclusive, and voided payments are kept so the report shows them
        // together with their order status.
        var rows = await db.OrderPayments.AsNoTracking()
            .Where(p => p.Date >= from && p.Date <= to)
            .Join(db.Orders, p => p.OrderId, o => o.Id, (p, o) => new
            {
                Payment = p,
                o.Number,
                CustomerName = o.Customer.Name,
                o.Currency,
                o.Status,
            })
            .ToListAsync(cancellationToken);

        // Sorting runs in memory after the query so order numbers are compared ordinally,
        // independent of database collation.
        return rows
            .Select(r => new PaymentReportRow(r.Payment, r.Number, r.CustomerName, r.Currency, r.Status))
            .OrderBy(r => r.Payment.Date)
            .ThenBy(r => r.OrderNumber, StringComparer.Ordinal)
            .ThenBy(r => r.Payment.Number)
            .ToList();
    }

    /// <summary>Bilance zákazníků podle měny — ze stavu, měny a celkové částky jejich objednávek
    /// a součtu nezrušených plateb ke každé z nich.</summary>
    public async Task<IReadOnlyDictionary<int, IReadOnlyList<CustomerBalance>>> CustomerBalancesAsync(
        CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        var orders = await db.Orders.AsNoTracking()
            .Select(o => new { o.Id, o.CustomerId, o.Status, o.Currency, o.TotalAmount })
            .ToListAsync(cancellationToken);

        // Voided payments are excluded before summing; each order's total is in the order currency
        // because OrderAmount is used.
        var paid = (await db.OrderPayments.AsNoTracking()
                .Where(p => p.VoidedAtUtc == null)
                .Select(p => new { p.OrderId, p.OrderAmount })
                .ToListAsync(cancellationToken))
            .GroupBy(p => p.OrderId)
            .ToDictionary(g => g.Key, g => g.Sum(p => p.OrderAmount));

        // Orders with no payment get zero from GetValueOrDefault, so they still count toward the
        // customer's balance. Customers with no orders do not appear in the dictionary at all.
        return orders.GroupBy(o => o.CustomerId)
            .ToDictionary(
                g => g.Key,
                g => (IReadOnlyList<CustomerBalance>)CustomerBalance.Of(
                    g.Select(o => (o.Status, o.Currency, o.TotalAmount, paid.GetValueOrDefault(o.Id)))));
    }
}

// PaymentReceipt is built from PaymentModels.cs (the fuller copy, with BalanceAfter and
// ReceiptNumber, as the App reads it); this second copy stays out of the build.
#if false
/// <summary>Doklad platby — platba, objednávka (vyřešené položky) a její bilance.</summary>
public sealed record PaymentReceipt(OrderPayment Payment, Order Order, PaymentBalance Balance);
#endif
