using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Catalog;
using RalraRa.Core.Orders;

namespace RalraRa.Data.Services;

// What saving an edited profile into a system would do, counted before it happens.
public sealed record OrderUse(int OrderId, string Number, OrderStatus Status)
{
    /// <summary>
    /// Every order that is not deleted still uses the profile, even one that will not recalculate.
    /// </summary>
    public bool IsAffected => Status != OrderStatus.Cancelled;
    // Only these recalculate when opened.
    public bool IsRecalculated => OrderStatusRules.IsEditable(Status);
}

/// <summary>
/// Pairs the profile before the edit with its new role and face width, along with each order that
/// uses it.
/// </summary>
public sealed record ProfileImpact(Profile Old, ProfileRole NewRole, decimal NewFaceWidthMm,
    IReadOnlyList<OrderUse> Orders);
