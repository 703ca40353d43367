using System.Text.Json.Serialization;

namespace RalraRa.Core.Constructions;

/// <summary>
/// A leaf of the construction tree: one field, what fills it, and its glazing. A sash whose light
/// is divided holds the division in <see cref="Inner"/>; its panes are fields themselves.
/// </summary>
public sealed class FieldNode : ConstructionNode
{
    public FieldFill Fill { get; set; }
    public HingeSide Hinge { get; set; }
    public OpeningDirection Direction { get; set; }

    /// <summary>Where a sliding leaf rolls; Left is the value of a field that does not slide.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public SlideDirection SlideTo { get; set; }

    /// <summary>The rail a sliding leaf runs in, counted from 0.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public int Track { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool HasKeyLock { get; set; }

    public string? GlassCode { get; set; }

    /// <summary>The field's own sash profile; overrides <see cref="Construction.SashProfileCode"/>.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? SashProfileCode { get; set; }

    /// <summary>The pane's own bead; overrides <see cref="Construction.BeadProfileCode"/>.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? BeadProfileCode { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? InnerGasketCode { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? OuterGasketCode { get; set; }

    /// <summary>Bead and gaskets were set by hand; the glazing table leaves them alone.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool GlazingByHand { get; set; }

    /// <summary>The division of the sash's light into panes, or null for a single pane.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public SplitNode? Inner { get; set; }

    /// <summary>Whether the pane carries a bead or gaskets of its own (schema 5).</summary>
    [JsonIgnore]
    public bool HasOwnGlazing => BeadProfileCode is not null || InnerGasketCode is not null
        || OuterGasketCode is not null || GlazingByHand;

    /// <summary>A fresh fixed field glazed like <paramref name="field"/>.</summary>
    public static FieldNode GlazedLike(FieldNode field)
    {
        ArgumentNullException.ThrowIfNull(field);
        var result = new FieldNode();
        result.CopyGlazing(field);
        return result;
    }

    /// <summary>Takes over the glass, bead and gaskets of <paramref name="field"/>.</summary>
    public void CopyGlazing(FieldNode field)
    {
        ArgumentNullException.ThrowIfNull(field);
        GlassCode = field.GlassCode;
        BeadProfileCode = field.BeadProfileCode;
        InnerGasketCode = field.InnerGasketCode;
        OuterGasketCode = field.OuterGasketCode;
        GlazingByHand = field.GlazingByHand;
    }

    /// <summary>A copy with the same fill, glazing and inner division, every node under a new id.</summary>
    public FieldNode CopyAsNew()
    {
        var copy = (FieldNode)DeepClone();
        foreach (var node in copy.DescendantsAndSelf())
            node.Id = Guid.NewGuid();
        return copy;
    }

    public override ConstructionNode DeepClone() => new FieldNode
    {
        Id = Id,
        Fill = Fill,
        Hinge = Hinge,
        Direction = Direction,
        SlideTo = SlideTo,
        Track = Track,
        HasKeyLock = HasKeyLock,
        GlassCode = GlassCode,
        SashProfileCode = SashProfileCode,
        BeadProfileCode = BeadProfileCode,
        InnerGasketCode = InnerGasketCode,
        OuterGasketCode = OuterGasketCode,
        GlazingByHand = GlazingByHand,
        Inner = (SplitNode?)Inner?.DeepClone(),
    };

    /// <summary>The field itself, then the panes of its sash, if divided.</summary>
    public override IEnumerable<ConstructionNode> DescendantsAndSelf()
    {
        yield return this;
        if (Inner is null)
            yield break;
        foreach (var d in Inner.DescendantsAndSelf())
            yield return d;
    }
}
