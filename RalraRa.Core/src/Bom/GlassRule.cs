/*
 * Walks every pane of every field, passes the pane's rule issues on as warnings, then adds one
 * glass line per pane; the line also carries the inner glass size when there is one, and the
 * outline and area when the glass is shaped.
 */
namespace RalraRa.Core.Bom;

using RalraRa.Core.Constructions;

/// <summary>One glass line per pane, priced by its size or, for a shaped pane, by its outline and area.</summary>
public sealed class GlassRule : IBomRule
{
    /// <inheritdoc />
    public void Apply(BomContext context, BomBuilder builder)
    {
        foreach (var field in context.Fields)
        {
            foreach (var pane in field.Geometry.Panes)
            {
                foreach (var issue in pane.RuleIssues)
                {
                    builder.Warn(issue.MessageKey, issue.Args);
                }
                var glass = context.Catalog.FindGlass(pane.Field.GlassCode);
                // The line below is still added when the code finds no glass, so the pane keeps
                // its line; the warning names it as field.pane, such as 2.1, or just the field
                // when the pane has no number.
                if (glass is null)
                {
                    builder.Warn("Bom_GlassNotChosen",
                        pane.Number is { } number ? $"{field.Number}.{number}" : (object)field.Number);
                }
                builder.AddGlass(field.Number, glass, pane.Glass.Width, pane.Glass.Height, pane.Number,
                    inner: pane.InnerGlass is { } innerGlass ? (innerGlass.Width, innerGlass.Height) : null,
                    shaped: pane.GlassShape is { } shape
                        ? (GlassOutline.Of(shape), pane.GlassAreaM2)
                        : null);
            }
        }
    }
}
