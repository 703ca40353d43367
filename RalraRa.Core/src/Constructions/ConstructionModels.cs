using RalraRa.Core.Catalog;
using RalraRa.Core.Geometry;

namespace RalraRa.Core.Constructions;

/// <summary>Frame geometry in millimetres.
/// <para>Put the outside in <see cref="Outer"/> and the opening in
/// <see cref="Inner"/>.</para>
/// <para>Put the profile in <see cref="Profile"/> and the threshold profile in
/// <see cref="Threshold"/>; <see cref="OuterShape"/> and
/// <see cref="InnerShape"/> state the edge paths.</para></summary>
public sealed record FrameGeometry(RectMm Outer, RectMm Inner, Profile Profile, Profile? Threshold = null)
{
    /// <summary>Outer outline.</summary>
    public PolygonMm? OuterShape { get; init; }

    /// <summary>Inner opening outline.</summary>
    public PolygonMm? InnerShape { get; init; }
}

/// <summary>Sash geometry in millimetres.</summary>
/// <remarks><see cref="OuterShape"/> and <see cref="LightShape"/> state edge
/// paths when the caller has them.</remarks>
public sealed record SashGeometry(RectMm Outer, RectMm Light, Profile Profile)
{
    /// <summary>Outer outline.</summary>
    public PolygonMm? OuterShape { get; init; }

    /// <summary>Light outline.</summary>
    public PolygonMm? LightShape { get; init; }
}

/// <summary>Glass panel geometry in millimetres.</summary>
public sealed record PaneGeometry(
    FieldNode Field,
    RectMm Light,
    FieldEdges Edges,
    RectMm Glass,
    int? Number)
{
    /// <summary>Inner glass rectangle when set.</summary>
    public RectMm? InnerGlass { get; init; }

    /// <summary>Profile/bead checks that could not be performed.
    /// Empty unless set by the calling code.</summary>
    public IReadOnlyList<RuleIssue> RuleIssues { get; init; } = Array.Empty<RuleIssue>();

    /// <summary>Light outline when set.</summary>
    public PolygonMm? LightShape { get; init; }

    /// <summary>Edge attributes for the segments of
    /// <see cref="LightShape"/>.</summary>
    public IReadOnlyList<FieldEdge>? ShapeEdges { get; init; }

    /// <summary>State an edge path for a non-rectangular panel when set.</summary>
    public PolygonMm? GlassShape { get; init; }

    /// <summary>Calculate from <see cref="GlassShape"/> when set, otherwise
    /// from <see cref="Glass"/> rectangle.</summary>
    public decimal GlassAreaM2 => (Glass.Width <= 0m || Glass.Height <= 0m)
        ? 0m
        : (GlassShape?.AreaMm2 ?? Glass.Width * Glass.Height) / 1_000_000m;
}

/// <summary>Explain why glass derivation could not check a profile bead.</summary>
public sealed record RuleIssue(string Profile, string? Bead, bool IsMissing)
{
    /// <summary>Shared issue for a shaped pane.</summary>
    public static RuleIssue ShapedGlass { get; } = new(string.Empty, null, false)
    {
        IsShapedGlass = true
    };

    /// <summary>State that the issue concerns a non-rectangular glass shape.</summary>
    public bool IsShapedGlass { get; private init; }

    /// <summary>Resource key for BoM presentation.</summary>
    public string MessageKey => IsShapedGlass
        ? "Bom_ShapedGlassUnverified"
        : Bead is null
            ? IsMissing ? "Bom_GlassRuleMissing" : "Bom_GlassRuleUnverified"
            : IsMissing ? "Bom_BeadRuleMissing" : "Bom_BeadRuleUnverified";

    /// <summary>Values for <see cref="MessageKey"/>.</summary>
    public object[] Args => IsShapedGlass ? Array.Empty<object>() : Bead is null ? [Profile] : [Profile, Bead];
}
