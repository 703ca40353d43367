/*
 * Holds the computed geometry of a construction and answers lookups by node id. Field, Divider and
 * Pane each scan their lists in order and return the first match or null. Region combines them: it
 * tries a field's light, then a pane's light inside divided fields, then a divider's region from
 * both divider lists, and returns null when nothing matches.
 */
using RalraRa.Core.Geometry;

namespace RalraRa.Core.Constructions;

/// <summary>
/// Рассчитанная геометрия конструкции: рама, поля, разделители и, для навесной
/// стены, её оси.
/// </summary>
public sealed class ConstructionGeometry
{
    /// <summary>
    /// The lists are stored as the references passed in; no copy is made here.
    /// </summary>
    internal ConstructionGeometry(
        FrameGeometry frame,
        IReadOnlyList<FieldGeometry> fields,
        IReadOnlyList<DividerGeometry> dividers,
        IReadOnlyList<DividerGeometry> sashDividers,
        CurtainWallGeometry? curtainWall = null)
    {
        Frame = frame;
        Fields = fields;
        Dividers = dividers;
        SashDividers = sashDividers;
        CurtainWall = curtainWall;
    }

    public FrameGeometry Frame { get; }
    public CurtainWallGeometry? CurtainWall { get; }
    public IReadOnlyList<FieldGeometry> Fields { get; }
    public IReadOnlyList<DividerGeometry> Dividers { get; }
    public IReadOnlyList<DividerGeometry> SashDividers { get; }

    /// <summary>
    /// Main dividers come first, then sash dividers, so Divider finds a main divider before a sash
    /// divider with the same split id.
    /// </summary>
    public IEnumerable<DividerGeometry> AllDividers => Dividers.Concat(SashDividers);

    public FieldGeometry? Field(Guid id) =>
        Fields.FirstOrDefault(f => f.Field.Id == id);

    public DividerGeometry? Divider(Guid id) =>
        AllDividers.FirstOrDefault(d => d.Split.Id == id);

    /// <summary>
    /// Only fields with IsDivided are searched, and a pane matches by the id of its own Field.
    /// </summary>
    public PaneGeometry? Pane(Guid id) =>
        Fields.Where(f => f.IsDivided)
            .SelectMany(f => f.Panes)
            .FirstOrDefault(p => p.Field.Id == id);

    /// <summary>
    /// The order of the checks decides the result: if an id matched both a field and a pane, the
    /// field's light is returned.
    /// </summary>
    public RectMm? Region(Guid id)
    {
        var field = Field(id);
        if (field is not null)
            return field.Light;
        var pane = Pane(id);
        if (pane is not null)
            return pane.Light;
        return Divider(id)?.Region;
    }
}
