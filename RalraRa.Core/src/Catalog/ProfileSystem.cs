using RalraRa.Core.Common;
using RalraRa.Core.Cutting;
using RalraRa.Core.Defaults;
using RalraRa.Core.Pricing;

namespace RalraRa.Core.Catalog;

/// <summary>
/// A profile system of the catalog: its profiles, the rules between them, its
/// glazing ranges, and the cutting and size limits a drawing of it obeys.
/// </summary>
public class ProfileSystem
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Manufacturer { get; set; }

    public Material Material { get; set; }

    public SystemKind Kind { get; set; }

    public bool IsActive { get; set; } = true;

    /// <summary>Added at each end of a welded member.</summary>
    public decimal WeldAllowancePerEndMm { get; set; } = DomainDefaults.PvcWeldAllowancePerEndMm;

    /// <summary>The weld allowance a new system of <paramref name="material"/> starts with: only PVC is welded.</summary>
    public static decimal DefaultWeldAllowance(Material material) => material == Material.Pvc ? DomainDefaults.PvcWeldAllowancePerEndMm : DomainDefaults.AluminiumWeldAllowancePerEndMm;

    public decimal SawKerfMm { get; set; } = DomainDefaults.SawKerfMm;
    /// <summary>
    /// Kept as text and parsed on every read of StockBarLengthList, so edits to the text show at
    /// once.
    /// </summary>
    public string StockBarLengths { get; set; } = StockLengths.Default;
    public IReadOnlyList<decimal> StockBarLengthList => StockLengths.Parse(StockBarLengths);

    /// <summary>Trimmed off the ends of every bar.</summary>
    public decimal BarEndTrimMm { get; set; } = DomainDefaults.BarEndTrimMm;
    /// <summary>
    /// Offcuts shorter than this are treated as waste rather than kept for reuse.
    /// </summary>
    public decimal MinReusableOffcutMm { get; set; } = DomainDefaults.MinReusableOffcutMm;
    public decimal MinFieldSizeMm { get; set; } = DomainDefaults.MinFieldSizeMm;

    public decimal MinSashWidthMm { get; set; } = DomainDefaults.MinSashWidthMm;
    public decimal MinSashHeightMm { get; set; } = DomainDefaults.MinSashHeightMm;
    public decimal MaxSashWidthMm { get; set; } = DomainDefaults.MaxSashWidthMm;
    public decimal MaxSashHeightMm { get; set; } = DomainDefaults.MaxSashHeightMm;
    public decimal MaxDoorLeafWidthMm { get; set; } = DomainDefaults.MaxDoorLeafWidthMm;
    public decimal MaxDoorLeafHeightMm { get; set; } = DomainDefaults.MaxDoorLeafHeightMm;
    public decimal MaxSlidingSashWidthMm { get; set; } = DomainDefaults.MaxSlidingSashWidthMm;
    public decimal MaxSlidingSashHeightMm { get; set; } = DomainDefaults.MaxSlidingSashHeightMm;

    /// <summary>The smallest side a shaped sash may have.</summary>
    public decimal MinShapedSashSideMm { get; set; } = DomainDefaults.MinShapedSashSideMm;

    /// <summary>The arch's steepest edge — shallower is fine, steeper is what the limit means by "too curved".</summary>
    public decimal MaxShapedSashSlopeDeg { get; set; } = DomainDefaults.MaxShapedSashSlopeDeg;
    public bool ShapedSashLimitsVerified { get; set; }

    public MullionJoint MullionJoint { get; set; }
    public CutJoint ThresholdJoint { get; set; }

    /// <summary>How the beads are joined at the corners.</summary>
    public CutJoint BeadJoint { get; set; } = CutJoint.Mitre45;
    public GlassRounding GlassRounding { get; set; }
    public bool ShapedGlassVerified { get; set; }

    public int DoorHingeCount { get; set; } = DomainDefaults.DoorHingeCount;
    /// <summary>
    /// A percentage of the sash height, e.g. 50 on a 1400 mm sash puts the handle at 700 mm.
    /// </summary>
    public decimal SashHandleHeightPercent { get; set; } = DomainDefaults.SashHandleHeightPercent;
    /// <summary>
    /// Unlike the sash handle, a door handle is a fixed height in mm, not a percentage.
    /// </summary>
    public decimal DoorHandleHeightMm { get; set; } = DomainDefaults.DoorHandleHeightMm;

    public List<Profile> Profiles { get; set; } = [];
    public List<ProfileRule> Rules { get; set; } = [];
    public List<GlazingRule> GlazingRules { get; set; } = [];
}
