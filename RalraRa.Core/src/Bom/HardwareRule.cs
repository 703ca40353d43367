namespace RalraRa.Core.Bom;

using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;

/// <summary>One kind of hardware part a sash takes, and how many. Which kinds and which catalog entries
/// are pluggable (<see cref="IHardwareRequirements"/>, <see cref="IHardwareSelector"/>).</summary>
public sealed record HardwareRequirement(HardwareKind Kind, decimal Quantity);

/// <summary>Which hardware parts one sash takes, from the needs of its node. Hinges are counted by the
/// system, every other part once.</summary>
public sealed class DefaultHardwareRequirements : IHardwareRequirements
{
    public IEnumerable<HardwareRequirement> For(BomContext context, BomField field)
    {
        var shaped = field.Geometry.Sash?.OuterShape is not null;
        // Shaped sashes and passive sashes can need a different set of parts.
        return HardwareNeeds.Of(field.Node, field.Geometry.IsPassive, shaped).Select(kind =>
            new HardwareRequirement(kind, kind == HardwareKind.Hinge ? context.System.DoorHingeCount : 1m));
    }
}

/// <summary>Picks the catalog entry: the construction's own selection (if it names one) beats
/// the system's marked default.</summary>
public sealed class DefaultHardwareSelector : IHardwareSelector
{
    public Hardware? Select(BomContext context, BomField field, HardwareKind kind)
        => context.Construction.HardwareCodes?.TryGetValue(kind, out var code) == true
            ? (code is null ? null : context.Catalog.FindHardware(code))
            : DefaultHardware.Of(context.Catalog.Hardware, context.System.Id, kind);
}

/// <summary>One line per requirement, priced to the sash.</summary>
public sealed class HardwareRule(IHardwareRequirements requirements, IHardwareSelector selector) : IBomRule
{
    /// <summary>
    /// Without arguments the rule uses the default requirements and selector.
    /// </summary>
    public HardwareRule()
        : this(new DefaultHardwareRequirements(), new DefaultHardwareSelector())
    {
    }

    public void Apply(BomContext context, BomBuilder builder)
    {
        foreach (var field in context.Fields)
        {
            foreach (var need in requirements.For(context, field))
            {
                var hardware = selector.Select(context, field, need.Kind);
                // A part with no catalog entry gives a warning naming the kind and the field, and
                // the other parts are still added.
                if (hardware is null)
                {
                    builder.Warn("Bom_HardwareMissing", need.Kind, field.Number);
                    continue;
                }
                builder.AddHardware(SashRule.SashElement(field), field.Number, hardware, need.Quantity);
            }
        }
    }
}
