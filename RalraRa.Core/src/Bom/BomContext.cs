/*
 * Builds the read-only context for a BOM calculation. The constructor stores its inputs, looks up
 * the construction's color in the catalog, and assigns each field and divider a number. Fields are
 * numbered from 1 in geometry order. Frame dividers get separate counters for stulps, mullions and
 * transoms. Sash dividers take the number of the sash field they belong to.
 */
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;
using RalraRa.Core.Pricing;

namespace RalraRa.Core.Bom;

/// <summary>Поле с номером и привязкой геометрии.</summary>
public sealed record BomField(int Number, FieldGeometry Geometry)
{
    public FieldNode Node => Geometry.Field;
}

public sealed record BomDivider(BomElement Element, int Number, DividerGeometry Geometry);

/// <summary>Контекст расчета BOM: исходная модель, её геометрия и профильная система.</summary>
public sealed class BomContext
{
    internal BomContext(
        Construction construction,
        ProfileSystem system,
        ConstructionProfiles profiles,
        ConstructionGeometry geometry,
        ConstructionCatalog catalog)
    {
        Construction = construction;
        System = system;
        Profiles = profiles;
        Geometry = geometry;
        Catalog = catalog;
        Color = catalog.FindColor(construction.ColorCode);

        // The index is shifted by one, so the third field in geometry order gets Number 3.
        Fields = geometry.Fields.Select((f, i) => new BomField(i + 1, f)).ToList();

        // Each counter is incremented before use, so the first stulp, the first mullion and the
        // first transom are each numbered 1.
        int mullions = 0, transoms = 0, stulps = 0;
        // Frame dividers come before sash dividers. For a sash divider, First throws if its sash
        // field is not in Fields.
        Dividers = [
            .. geometry.Dividers.Select(d =>
            {
                // Stulps are checked before orientation, so a vertical stulp is never counted as a
                // mullion.
                if (d.IsStulp)
                    return new BomDivider(BomElement.Stulp, ++stulps, d);
                return d.Split.Orientation == SplitOrientation.Vertical
                    ? new BomDivider(BomElement.Mullion, ++mullions, d)
                    : new BomDivider(BomElement.Transom, ++transoms, d);
            }),
            .. geometry.SashDividers.Select(d => new BomDivider(
                d.Split.Orientation == SplitOrientation.Vertical
                    ? BomElement.SashMullion
                    : BomElement.SashTransom,
                Fields.First(f => f.Node.Id == d.SashField.Id).Number,
                d)),
        ];
    }

    public Construction Construction { get; }
    public ProfileSystem System { get; }
    public ConstructionProfiles Profiles { get; }
    public ConstructionGeometry Geometry { get; }
    public ConstructionCatalog Catalog { get; }
    public Catalog.Color? Color { get; }
    public IReadOnlyList<BomField> Fields { get; }
    public IReadOnlyList<BomDivider> Dividers { get; }
    /// <summary>Припуск на приварку каждого торца, мм, из профильной системы.</summary>
    public decimal WeldAllowanceMm => this.System.WeldAllowancePerEndMm;
}
