namespace RalraRa.Core.Orders;

/// <summary>
/// A person the shop deals with.
/// </summary>
/// <remarks>
/// Orders carry the customer's name and contact details as free text, and most still do. A
/// <c>Customer</c> is the record an order points at when the same person comes back, so the shop
/// can see the history they have built up and remember how to call them without retyping it.
/// </remarks>
public class Customer
{
    /// <summary>Largest allowed customer name.</summary>
    public const int NameMaxLength = 200;

    /// <summary>
    /// Identifies the record that an order refers to when it points at this customer.
    /// </summary>
    public int Id { get; set; }

    /// <summary>The name the work is done under. Required; at most <see cref="NameMaxLength"/>.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Free text with no format checked here; null when not known.
    /// </summary>
    public string? Phone { get; set; }

    public string? Email { get; set; }

    /// <summary>Where the fitting goes — a site address, not the place the cheque comes from.</summary>
    public string? Address { get; set; }

    /// <summary>Tax office and number, when the customer is one that gets invoiced.</summary>
    public string? TaxId { get; set; }

    public string? Note { get; set; }

    /// <summary>
    /// Stored in UTC, like the other timestamps that carry the AtUtc suffix.
    /// </summary>
    public DateTime CreatedAtUtc { get; set; }
}
