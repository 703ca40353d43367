namespace RalraRa.Core.Catalog;

/// <summary>
/// A glazing-thickness range of a system, and what it consists of: bead profile,
/// inner gasket, outer gasket.
/// </summary>
/// <remarks>
/// Thickness is a property of the *insert*, not of a design: the same workpiece
/// glazed with a thinner and with a thicker glass pack wants different
/// beads and different gaskets. So it hangs off the system next to the other
/// system-scoped leaf data (<see cref="Profile"/>, <see cref="Reinforcement"/>,
/// <see cref="Hardware"/>), not off the design.
/// </remarks>
public class GlazingRule
{
    public int Id { get; set; }
    public int ProfileSystemId { get; set; }

    /// <summary>First thickness this row applies to. Rows of one system must not overlap.</summary>
    public decimal FromMm { get; set; }

    /// <summary>Last thickness this row applies to — inclusive at both ends.</summary>
    public decimal ToMm { get; set; }

    /// <summary>Null: this system has no inside bead for this range — curtain-wall glazing is bonded gasket-to-gasket.</summary>
    public int? BeadProfileId { get; set; }
    public Profile? BeadProfile { get; set; }

    /// <summary>
    /// Must be a gasket sold by the metre, generic or of this system; GlazingRuleValidator checks
    /// this.
    /// </summary>
    public int? InnerGasketId { get; set; }
    public Hardware? InnerGasket { get; set; }
    public int? OuterGasketId { get; set; }
    public Hardware? OuterGasket { get; set; }
}
