using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RalraRa.Core.Cutting;
using RalraRa.Core.Orders;
using RalraRa.Core.Payments;
using RalraRa.Core.Snapshots;

namespace RalraRa.Data.Configurations;

/// <summary>A customer — plain columns.</summary>
internal sealed class CustomerConfiguration : IEntityTypeConfiguration<Customer>
{
    public void Configure(EntityTypeBuilder<Customer> builder)
    {
        builder.Property(c => c.Name).IsRequired().HasMaxLength(Customer.NameMaxLength);
    }
}

/// <summary>An order — its items, its own extras and its snapshot go with it.</summary>
internal sealed class OrderConfiguration : IEntityTypeConfiguration<Order>
{
    public void Configure(EntityTypeBuilder<Order> builder)
    {
        builder.Property(o => o.Number).IsRequired().HasMaxLength(Order.NumberMaxLength);
        builder.HasIndex(o => o.Number).IsUnique();
        // The ordered and combined views are computed from Items and Extras, not stored.
        builder.Ignore(o => o.OrderedItems);
        builder.Ignore(o => o.AllExtras);
        builder.Ignore(o => o.Lines);
        // A customer with orders can't be deleted; CustomerService refuses it first.
        builder.HasOne(o => o.Customer).WithMany().HasForeignKey(o => o.CustomerId)
            .OnDelete(DeleteBehavior.Restrict);
        builder.HasMany(o => o.Items).WithOne().HasForeignKey(i => i.OrderId)
            .OnDelete(DeleteBehavior.Cascade);
        builder.HasMany(o => o.Extras).WithOne().HasForeignKey(e => e.OrderId)
            .OnDelete(DeleteBehavior.Cascade);
        // The lines go with every read of an order, so its totals, edits and copies count the extras.
        builder.Navigation(o => o.Extras).AutoInclude();
        builder.HasOne(o => o.Snapshot).WithOne().HasForeignKey<OrderSnapshot>(s => s.OrderId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}

/// <summary>A position — the construction is one JSON column; its extras go with it.</summary>
internal sealed class OrderItemConfiguration : IEntityTypeConfiguration<OrderItem>
{
    public void Configure(EntityTypeBuilder<OrderItem> builder)
    {
        builder.Property(i => i.Name).IsRequired().HasMaxLength(OrderItem.NameMaxLength);
        builder.Property(i => i.ConstructionJson).IsRequired();
        builder.Ignore(i => i.OrderedExtras);
        builder.HasMany(i => i.Extras).WithOne().HasForeignKey(e => e.OrderItemId)
            .OnDelete(DeleteBehavior.Cascade);
        builder.Navigation(i => i.Extras).AutoInclude();
    }
}

/// <summary>An extra line, owned by an order or by one of its positions.</summary>
internal sealed class OrderExtraConfiguration : IEntityTypeConfiguration<OrderExtra>
{
    public void Configure(EntityTypeBuilder<OrderExtra> builder)
    {
        builder.Property(e => e.Code).HasMaxLength(50);
        builder.Property(e => e.Name).IsRequired().HasMaxLength(200);
    }
}

/// <summary>A payment — numbered within its order; an order with payments can't be deleted.</summary>
internal sealed class OrderPaymentConfiguration : IEntityTypeConfiguration<OrderPayment>
{
    public void Configure(EntityTypeBuilder<OrderPayment> builder)
    {
        builder.Property(p => p.Note).HasMaxLength(OrderPayment.NoteMaxLength);
        builder.Property(p => p.VoidReason).HasMaxLength(OrderPayment.VoidReasonMaxLength);
        builder.HasIndex(p => new { p.OrderId, p.Number }).IsUnique();
        builder.HasOne<Order>().WithMany().HasForeignKey(p => p.OrderId)
            .OnDelete(DeleteBehavior.Restrict);
    }
}

/// <summary>The link of a cutting run to one order; the run keeps the numbers as text.</summary>
internal sealed class CuttingRunOrderConfiguration : IEntityTypeConfiguration<CuttingRunOrder>
{
    public void Configure(EntityTypeBuilder<CuttingRunOrder> builder)
    {
        builder.HasKey(r => new { r.CuttingRunId, r.OrderId });
        builder.HasOne<Order>().WithMany().HasForeignKey(r => r.OrderId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
