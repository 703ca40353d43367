using System;

namespace RalraRa.Core.Constructions;

/// <summary>The numbers a person edits: the frame's silhouette, not its points. <see cref="Construction.Shape"/> stays the authoritative outline.</summary>
public sealed record ShapeParameters(ShapeKind Kind, decimal LeftHeightMm, decimal RightHeightMm, decimal FlatMm = 0, decimal RidgeXMm = 0)
{
    /// <summary>Derived from <paramref name="construction"/>.<see cref="Construction.Shape"/>.</summary>
    public static ShapeParameters Of(Construction construction)
    {
        ArgumentNullException.ThrowIfNull(construction);
        var height = construction.HeightMm;
        // A rectangle keeps both sides at the full height, e.g. 1400 becomes Rectangle(1400,
        // 1400).
        if (!construction.IsShaped) return new(ShapeKind.Rectangle, height, height);
        var width = construction.WidthMm;
        var top = construction.Shape.Top;
        // The first and last top points give the side heights; Top is assumed to hold at least two
        // points.
        var left = top[0].HeightMm;
        var right = top[^1].HeightMm;
        // Three points match a named kind only when the middle point is level with the higher side
        // (a trapezoid with a flat run) or at full height above both sides (a gable); any other
        // outline is Custom.
        return top.Count switch
        {
            // Two corners are the degenerate trapezoid.
            2 => new(ShapeKind.Trapezoid, left, right),
            3 when left > right && top[1].HeightMm == left => new(ShapeKind.Trapezoid, left, right, FlatMm: top[1].XMm),
            3 when right > left && top[1].HeightMm == right => new(ShapeKind.Trapezoid, left, right, FlatMm: width - top[1].XMm),
            3 when top[1].HeightMm == height && left < height && right < height => new(ShapeKind.Gable, left, right, RidgeXMm: top[1].XMm),
            _ => new(ShapeKind.Custom, left, right),
        };
    }

    /// <summary>Proportions that make a just-chosen shape read as a shield or a roof instead of a degenerate rectangle.</summary>
    public static ShapeParameters Default(ShapeKind kind, decimal widthMm, decimal heightMm) => kind switch
    {
        ShapeKind.Trapezoid => new(kind, Math.Round(heightMm * 0.55m), heightMm),
        ShapeKind.Gable => new(kind, Math.Round(heightMm * 0.6m), Math.Round(heightMm * 0.6m), RidgeXMm: Math.Round(widthMm / 2m, 1)),
        _ => new(ShapeKind.Rectangle, heightMm, heightMm),
    };

    /// <summary>Null for a rectangle and for <see cref="ShapeKind.Custom"/> — there is nothing a form with three numbers could produce.</summary>
    public ConstructionShape ToShape(decimal widthMm, decimal heightMm) => Kind switch
    {
        ShapeKind.Trapezoid => ConstructionShape.Trapezoid(widthMm, LeftHeightMm, RightHeightMm, FlatMm),
        ShapeKind.Gable => new ConstructionShape { Top = [new(0, LeftHeightMm), new(RidgeXMm, heightMm), new(widthMm, RightHeightMm)] },
        _ => null,
    };
}
