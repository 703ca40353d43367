using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Orders;

namespace RalraRa.Data.Services;

/// <summary>
/// One customer plus how many orders they have.
/// </summary>
public sealed record CustomerSummary(Customer Customer, int OrderCount);

/// <summary>
/// The customer book: list, create/update and delete.
/// </summary>
public sealed class CustomerService
{
    private readonly IDbContextFactory<RalraRaDbContext> _dbFactory;

    public CustomerService(IDbContextFactory<RalraRaDbContext> dbFactory) => _dbFactory = dbFactory;

    /// <summary>UTC clock, injectable.</summary>
    public Func<DateTime> UtcNow { get; init; } = () => DateTime.UtcNow;

    /// <summary>All customers in name order, each with their order count.</summary>
    public async Task<IReadOnlyList<CustomerSummary>> ListAsync(CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        var customers = await db.Customers.AsNoTracking().ToListAsync(cancellationToken);
        // Counts come from a single grouped query, so the list costs two round trips however many
        // customers there are.
        var counts = await db.Orders.GroupBy(o => o.CustomerId)
            .Select(g => new { CustomerId = g.Key, Orders = g.Count() })
            .ToDictionaryAsync(x => x.CustomerId, x => x.Orders, cancellationToken);
        // Sorting happens in memory so the culture-aware, case-insensitive comparer can apply,
        // which SQLite cannot translate. A customer absent from the counts gets 0.
        return customers.OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase)
            .Select(c => new CustomerSummary(c, counts.GetValueOrDefault(c.Id)))
            .ToList();
    }

    /// <summary>Creates a customer (Id == 0) or updates the existing one with that Id. Returns the stored Id.</summary>
    public async Task<int> SaveAsync(Customer customer, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(customer);
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        Customer row;
        if (customer.Id == 0)
        {
            row = new Customer { CreatedAtUtc = UtcNow() };
            db.Customers.Add(row);
        }
        else
        {
            // Throws if no customer has this Id, so updating a deleted customer fails rather than
            // creating a new one.
            row = await db.Customers.SingleAsync(c => c.Id == customer.Id, cancellationToken);
        }

        // Name is required and only trimmed; a null Name throws here before anything is saved.
        row.Name = customer.Name.Trim();
        row.Phone = Clean(customer.Phone);
        row.Email = Clean(customer.Email);
        row.Address = Clean(customer.Address);
        row.TaxId = Clean(customer.TaxId);
        row.Note = Clean(customer.Note);
        await db.SaveChangesAsync(cancellationToken);
        // For a new row the Id is only assigned by SaveChangesAsync, so it must be read after the
        // save.
        return row.Id;
    }

    /// <summary>
    /// Deletes a customer that has no orders. A customer with orders is
    /// refused (returns false).
    /// </summary>
    public async Task<bool> DeleteAsync(int customerId, CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        // The order check and the delete are separate statements without a transaction, so an
        // order added in between is not seen.
        if (await db.Orders.AnyAsync(o => o.CustomerId == customerId, cancellationToken)) return false;
        // Deleting an Id that does not exist removes nothing but still returns true.
        await db.Customers.Where(c => c.Id == customerId).ExecuteDeleteAsync(cancellationToken);
        return true;
    }

    /// <summary>Trims optional text, collapsing blank to null.</summary>
    private static string? Clean(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();
}
