/*
 * Models a construction as a binary tree: a SplitNode divides its area into First and Second, and
 * a FieldNode is a leaf. JSON reads and writes the concrete type through the "node" property, with
 * the values "split" and "field". DeepClone copies a whole subtree and keeps every Id, so id
 * lookups that work on the original also work on the copy. DescendantsAndSelf walks the tree in
 * pre-order.
 */
using System.Text.Json.Serialization;

namespace RalraRa.Core.Constructions;

/// <summary>
/// Фигура конструкции заполняется рекурсивным разделением. Лист разделения
/// является <see cref="FieldNode"/>.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "node")]
[JsonDerivedType(typeof(SplitNode), "split")]
[JsonDerivedType(typeof(FieldNode), "field")]
public abstract class ConstructionNode
{
    /// <summary>
    /// Each new instance gets a fresh Guid, but DeepClone copies the Id and deserialization sets it
    /// from the stored value.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    public abstract ConstructionNode DeepClone();
    public abstract IEnumerable<ConstructionNode> DescendantsAndSelf();
}

public sealed class SplitNode : ConstructionNode
{
    public SplitOrientation Orientation { get; set; }
    public DividerKind Divider { get; set; }

    /// <summary>
    /// Позиция оси разделения.
    /// </summary>
    public decimal PositionMm { get; set; }

    /// <summary>
    /// Первая часть разделения является неподвижной.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool FirstIsPassive { get; set; }

    /// <summary>
    /// Профиль разделения. Переопределяет
    /// <see cref="Construction.MullionProfileCode"/> для данного разделения.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ProfileCode { get; set; }

    /// <summary>
    /// A new split starts with two empty field leaves, so both sides have a child before any are
    /// assigned.
    /// </summary>
    public ConstructionNode First { get; set; } = new FieldNode();
    public ConstructionNode Second { get; set; } = new FieldNode();

    /// <summary>
    /// Cloning a split that holds two fields creates three new objects that carry the same three
    /// Ids.
    /// </summary>
    public override ConstructionNode DeepClone() => new SplitNode
    {
        Id = Id,
        Orientation = Orientation,
        Divider = Divider,
        PositionMm = PositionMm,
        FirstIsPassive = FirstIsPassive,
        ProfileCode = ProfileCode,
        First = First.DeepClone(),
        Second = Second.DeepClone(),
    };

    /// <summary>
    /// Example: if split S has field A as First and split T (fields B, C) as Second, the walk
    /// yields S, A, T, B, C.
    /// </summary>
    public override IEnumerable<ConstructionNode> DescendantsAndSelf()
    {
        yield return this;
        foreach (var d in First.DescendantsAndSelf())
            yield return d;
        foreach (var d in Second.DescendantsAndSelf())
            yield return d;
    }
}
