using RalraRa.Core.Orders;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>
/// One read-only row of the order detail's items table. <see cref="SizeText"/>
/// and the money fields are pre-formatted; <see cref="Item"/>
/// stays attached so the detail row can apply the price-override commands. <see cref="IsUnpinned"/>
/// is true when <see cref="UnpinnedText"/> carries the localized notice; such a row
/// may have no <see cref="Item"/>.
/// </summary>
public sealed record OrderItemRow(
    OrderItem? Item,
    string SizeText,
    string CostText,
    string UnitPriceText,
    string TotalText,
    ProfitText Profit,
    bool IsPriceIncomplete,
    string? UnpinnedText)
{
    /// <summary>
    /// Unpinned rows may have no Item, so they report not fixed instead of throwing.
    /// </summary>
    public bool IsPriceFixed => Item?.IsPriceFixed == true;

    /// <summary>
    /// Derived from UnpinnedText so the flag and the notice text cannot disagree.
    /// </summary>
    public bool IsUnpinned => UnpinnedText is not null;
}
