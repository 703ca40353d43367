using RalraRa.Core.Common;
using RalraRa.Core.Pricing;

namespace RalraRa.Core.Catalog;

/// <summary>
/// Anything sold bought-in: hinges, espagnolette, keeps, adapters, and the
/// gaskets the system needs — all share <see cref="Price"/>, so adapters and
/// gaskets are just <see cref="Kind"/>s here. NULL <see cref="ProfileSystemId"/>
/// → a generic row every system can use, e.g. a screw that fits any frame.
/// </summary>
public class Hardware : ICatalogMaterial, IDefaultable
{
    public int Id { get; set; }

    /// <summary>Null: fits any system — the generic case the class doc names.</summary>
    public int? ProfileSystemId { get; set; }
    public ProfileSystem? ProfileSystem { get; set; }

    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public HardwareKind Kind { get; set; }
    public HardwareUnit Unit { get; set; }

    /// <summary>
    /// Shared by hinges, adapters and gaskets alike; its meaning per unit follows Unit.
    /// </summary>
    public Money Price { get; set; }
    public bool IsArchived { get; set; }

    /// <summary>The version Setup uses for its slot, the others are rollback targets.</summary>
    public bool IsDefault { get; set; }
}
