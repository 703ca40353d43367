using System.Text.Json.Serialization;
using RalraRa.Core.Catalog;
using RalraRa.Core.Geometry;

namespace RalraRa.Core.Constructions;

/// <summary>A single construction: aluminium, door, steel door, or entry group.</summary>
public sealed class Construction
{
    public ConstructionType Type { get; set; }
    public string SystemCode { get; set; } = string.Empty;
    public string? ColorCode { get; set; }
    public decimal WidthMm { get; set; }
    public decimal HeightMm { get; set; }
    public bool HasThreshold { get; set; }
    public string? FrameProfileCode { get; set; }
    public string? SashProfileCode { get; set; }
    public string? MullionProfileCode { get; set; }
    public string? TransomProfileCode { get; set; }
    public string? ThresholdProfileCode { get; set; }
    /// <summary>The construction's one glazing bead, by profile code; the UI offers one whose reference opening fits the sash pocket.</summary>
    public string? BeadProfileCode { get; set; }

    /// <summary>True when the bead was deliberately taken off at Configure: the opening then has exactly one pocket face and the glass counts one beading segment.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool NoBead { get; set; }

    /// <summary>The profile code for the vertical partitions that carry no sash (optional); falls back down the default chain.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? StulpProfileCode { get; set; }

    /// <summary>
    /// A sorted dictionary keeps key order stable, so files and comparisons are deterministic.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public SortedDictionary<HardwareKind, string>? HardwareCodes { get; set; }

    /// <summary>
    /// Null means no reinforcements assigned; DeepClone preserves the comparer so key matching
    /// stays the same in the copy.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public SortedDictionary<string, string>? ReinforcementCodes { get; set; }

    /// <summary>Top reveal-cap profile code (Window system); omitted from the file when unset.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? CapProfileCode { get; set; }

    /// <summary>VENT system — the door-jamb glass frame profile code; omitted from the file when unset so an aluminium construction behaves exactly as before.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? VentFrameProfileCode { get; set; }

    /// <summary>VENT system — the door-jamb PRESSURE PLATE (прижимной план.) between the two glass frames; omitted from the file when unset.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? PressurePlateProfileCode { get; set; }

    /// <summary>Which vertices of the slot the draft moved, and how far; omitted from the file when the slot is the untouched rectangle.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ConstructionShape? Shape { get; set; }

    /// <summary>Whether <c>Shape</c> applies at the draft's current height; the stored record keeps it across heights.</summary>
    [JsonIgnore]
    public bool IsShaped => Shape is { } shape && shape.IsShapedFor(HeightMm);

    /// <summary>The construction's outer face in its own slot coordinates — the rectangle, or it with its shaped vertices walked off it.</summary>
    [JsonIgnore]
    public PolygonMm Outline => IsShaped ? Shape!.Outline(WidthMm, HeightMm) : PolygonMm.FromRect(new RectMm(0m, 0m, WidthMm, HeightMm));

    /// <summary>m² for glazing and facade totals — the outline's area when shaped, else width × height.</summary>
    [JsonIgnore]
    public decimal OuterAreaM2 => (IsShaped ? Outline.AreaMm2 : WidthMm * HeightMm) / 1_000_000m;

    /// <summary>The outer perimeter — the outline's when shaped, else the rectangle's.</summary>
    [JsonIgnore]
    public decimal OuterPerimeterMm => IsShaped ? Outline.PerimeterMm : 2m * (WidthMm + HeightMm);

    /// <summary>A copy whose root, shape and codes are independent of this instance (duplicate-per-slot).</summary>
    public Construction DeepClone() => new()
    {
        Type = Type,
        SystemCode = SystemCode,
        ColorCode = ColorCode,
        WidthMm = WidthMm,
        HeightMm = HeightMm,
        HasThreshold = HasThreshold,
        FrameProfileCode = FrameProfileCode,
        SashProfileCode = SashProfileCode,
        MullionProfileCode = MullionProfileCode,
        TransomProfileCode = TransomProfileCode,
        ThresholdProfileCode = ThresholdProfileCode,
        BeadProfileCode = BeadProfileCode,
        NoBead = NoBead,
        StulpProfileCode = StulpProfileCode,
        CapProfileCode = CapProfileCode,
        PressurePlateProfileCode = PressurePlateProfileCode,
        VentFrameProfileCode = VentFrameProfileCode,
        HardwareCodes = HardwareCodes is null ? null : new SortedDictionary<HardwareKind, string>(HardwareCodes),
        ReinforcementCodes = ReinforcementCodes is null ? null : new SortedDictionary<string, string>(ReinforcementCodes, ReinforcementCodes.Comparer),
        Shape = Shape?.DeepClone(),
        Root = Root.DeepClone()
    };

    /// <summary>
    /// A new construction starts as one undivided field.
    /// </summary>
    public ConstructionNode Root { get; set; } = new FieldNode();

    /// <summary>
    /// Re-walks the tree on every enumeration; results reflect the current tree, not a snapshot.
    /// </summary>
    public IEnumerable<ConstructionNode> Nodes => Root.DescendantsAndSelf();

    public IEnumerable<FieldNode> Fields => Nodes.OfType<FieldNode>();

    /// <summary>
    /// Returns the first match in tree order; ids are expected unique, and a missing id gives null.
    /// </summary>
    public ConstructionNode? Find(Guid id) => Nodes.FirstOrDefault(n => n.Id == id);

    /// <summary>Interior partitions that carry no sash — the design intent the word STULP names.</summary>
    public IEnumerable<SplitNode> Stulps => FrameSplits(Root).Where(IsStulp);

    /// <summary>The frame-partition identity: a vertical false mullion.</summary>
    internal static bool IsStulp(SplitNode? split) =>
        split is { Divider: DividerKind.FalseMullion, Orientation: SplitOrientation.Vertical };

    /// <summary>Every partition under the node, the node itself first, in tree order.</summary>
    internal static IEnumerable<SplitNode> FrameSplits(ConstructionNode node)
    {
        // Leaves end the walk, so a construction whose root is a field has no partitions and no
        // stulps.
        if (node is not SplitNode split) return [];

        // Prepend puts the split ahead of both subtrees, giving pre-order: parent, then all of
        // First, then all of Second.
        return FrameSplits(split.First).Concat(FrameSplits(split.Second)).Prepend(split);
    }

    /// <summary>The leaf whose inner sash element holds this node, or null (the node is a partition, an outer element, or absent).</summary>
    public FieldNode? FindSashOwner(Guid id) => Fields.FirstOrDefault(f => f.Inner is { } inner && inner.DescendantsAndSelf().Any(n => n.Id == id));

    /// <summary>The split holding this node as a direct child, or null.</summary>
    public SplitNode? FindParent(Guid id) => Nodes.OfType<SplitNode>().FirstOrDefault(s => s.First.Id == id || s.Second.Id == id);
}
