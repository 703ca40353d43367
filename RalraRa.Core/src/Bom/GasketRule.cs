namespace RalraRa.Core.Bom;

using RalraRa.Core.Constructions;

/// <summary>How much gasket each pane takes, of its chosen inner and outer codes, sold by the metre —
/// one strip round the glass.</summary>
public sealed class GasketRule : IBomRule
{
    /// <inheritdoc />
    public void Apply(BomContext context, BomBuilder builder)
    {
        foreach (var field in context.Fields)
        {
            foreach (var pane in field.Geometry.Panes)
            {
                // A shaped pane uses its rounded outline perimeter; a rectangle uses 2 × (width +
                // height). For example, 800 × 600 mm gives 2.8 m.
                var metres = (pane.GlassShape is { } shape
                    ? ShapeMath.RoundLength(shape.PerimeterMm)
                    : 2m * (pane.Glass.Width + pane.Glass.Height)) / 1000m;
                Strip(pane.Field.InnerGasketCode, BomElement.InnerGasket);
                Strip(pane.Field.OuterGasketCode, BomElement.OuterGasket);

                void Strip(string? code, BomElement element)
                {
                    // A code that is unset or not in the catalog adds no gasket line and gives no
                    // warning.
                    if (code is not null && context.Catalog.FindHardware(code) is { } hardware)
                    {
                        builder.AddAccessoryMetres(element, field.Number, pane.Number, hardware, metres);
                    }
                }
            }
        }
    }
}
