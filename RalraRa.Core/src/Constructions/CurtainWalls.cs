using RalraRa.Core.Catalog;
using RalraRa.Core.Common;

namespace RalraRa.Core.Constructions;

/// <summary>
/// Structural grid of a curtain wall: its lines at the <b>axes</b> (the centres of the members),
/// widths measured axis to axis. Mullions run through the whole height, so their spacings are the
/// columns; transoms belong to one column, and their spacings are that column's rows.
/// </summary>
public static class CurtainWallGrid
{
    /// <summary>Column widths, left to right, from the geometry it belongs to (empty for another type).</summary>
    public static IReadOnlyList<decimal> Columns(ConstructionGeometry geometry)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        // The distances between sorted mullion axes, so n mullions give n − 1 columns and none
        // gives an empty list.
        return Distances(MullionAxes(geometry));
    }

    /// <summary>Number of grid columns (zero for another type).</summary>
    public static int ColumnCount(ConstructionGeometry geometry) => Columns(geometry).Count;

    /// <summary>Row widths of one column, top to bottom (empty for another type).</summary>
    public static IReadOnlyList<decimal> Rows(ConstructionGeometry geometry, int column)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        // Top and bottom transoms are in the column's list, so the rows cover the full height axis
        // to axis.
        return Distances(TransomAxes(geometry, column).Select(t => t.Axis).ToList());
    }

    /// <summary>
    /// The grid column a node sits in: a transom's own column, else the column its field's centre
    /// falls into between the mullion axes; 1 when the node is unknown or the type is another.
    /// </summary>
    public static int ColumnOf(ConstructionGeometry geometry, Guid? nodeId)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        if (geometry.CurtainWall is not { } wall || nodeId is not { } id)
            return 1;

        // A node that is a transom's split reports that transom's stored column directly.
        var transom = wall.Transoms.FirstOrDefault(t => t.Split?.Id == id);
        if (transom is not null)
            return transom.Column;

        if (geometry.Field(id) is not { } field)
            return 1;
        var centre = field.Light.X + field.Light.Width / 2;
        // The outer axes are skipped so counting inner axes left of the field centre gives a
        // one-based column.
        return 1 + MullionAxes(geometry).Skip(1).SkipLast(1).Count(axis => axis < centre);
    }

    /// <summary>
    /// Drags the column widths (left to right) to new distances between mullion axes, the frame width
    /// following.
    /// False (nothing changed) for wrong count, non-positive distances or another construction type.
    /// </summary>
    public static bool SetColumns(Construction construction, ConstructionGeometry geometry, IReadOnlyList<decimal> distances)
    {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(geometry);
        ArgumentNullException.ThrowIfNull(distances);
        if (geometry.CurtainWall is null || distances.Count != ColumnCount(geometry) || distances.Any(d => d <= 0))
            return false;

        var mullions = geometry.CurtainWall.Mullions.OrderBy(m => m.Face.X).ToList();
        // Distances accumulate from the leftmost axis, which stays fixed; the edge mullions carry
        // no split, so only inner mullions move.
        var axis = Axis(mullions[0]);
        for (var i = 0; i < distances.Count; i++)
        {
            axis += distances[i];
            if (mullions[i + 1].Split is { } split && construction.Find(split.Id) is SplitNode node)
                node.PositionMm = axis;
        }
        // The width ends half the last mullion's face past the last axis, so the outer face keeps
        // its place relative to the axis.
        construction.WidthMm = axis + mullions[^1].Face.Width / 2;
        return true;
    }

    /// <summary>
    /// Drags the row heights of one column (top to bottom) to new distances between its transom axes,
    /// the frame height following. False for wrong count, non-positive distances or another type.
    /// </summary>
    public static bool SetRows(Construction construction, ConstructionGeometry geometry, int column, IReadOnlyList<decimal> distances)
    {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(geometry);
        ArgumentNullException.ThrowIfNull(distances);
        var transoms = TransomAxes(geometry, column);
        // Fewer than two transoms means the column is unknown or empty, so there are no rows to
        // set.
        if (transoms.Count < 2 || distances.Count != transoms.Count - 1 || distances.Any(d => d <= 0))
            return false;

        var axis = transoms[0].Axis;
        for (var i = 0; i < distances.Count; i++)
        {
            axis += distances[i];
            if (transoms[i + 1].Transom.Split is { } split && construction.Find(split.Id) is SplitNode node)
                node.PositionMm = axis;
        }
        // The height follows the last transom axis plus half its face; other columns' rows are not
        // rescaled.
        construction.HeightMm = axis + transoms[^1].Transom.Face.Height / 2;
        return true;
    }

    private static decimal Axis(CurtainMember mullion) => mullion.Face.X + mullion.Face.Width / 2;

    /// <summary>All mullion axes left to right.</summary>
    private static List<decimal> MullionAxes(ConstructionGeometry geometry) =>
        geometry.CurtainWall?.Mullions.Select(Axis).Order().ToList() ?? [];

    /// <summary>One column's transoms with their axes, top to bottom.</summary>
    private static List<(CurtainMember Transom, decimal Axis)> TransomAxes(ConstructionGeometry geometry, int column) =>
        geometry.CurtainWall?.Transoms.Where(t => t.Column == column)
            .Select(t => (Transom: t, Axis: t.Face.Y + t.Face.Height / 2))
            .OrderBy(t => t.Axis)
            .ToList() ?? [];

    private static List<decimal> Distances(List<decimal> axes) => axes.Zip(axes.Skip(1), (a, b) => b - a).ToList();
}

/// <summary>
/// Rules of the curtain wall construction type (<c>docs/curtain-wall.md</c>): a mullion and cross
/// structure vertically and horizontally that stand on the base, instead of a frame.
/// </summary>
public static class CurtainWalls
{
    /// <summary>Curtain wall type picked against a door system.</summary>
    public const string SystemOnlyKey = "Validation_Construction_CurtainWallSystemOnly";
    /// <summary>Any other construction type picked against a curtain wall system.</summary>
    public const string NotCurtainWallSystemKey = "Validation_Construction_SystemNotCurtainWall";

    /// <summary>Whether a profile system builds curtain walls (the system's own kind, not its profiles).</summary>
    public static bool IsCurtainWall(ProfileSystem system)
    {
        ArgumentNullException.ThrowIfNull(system);
        return system.Kind == SystemKind.CurtainWall;
    }

    /// <summary>Maximum width of a curtain wall, millimetres (<c>docs/construction.md</c>).</summary>
    public const decimal MaxWidthMm = 30000m;
    /// <summary>Maximum height of a curtain wall, millimetres (<c>docs/construction.md</c>).</summary>
    public const decimal MaxHeightMm = 15000m;

    /// <summary>
    /// Fills of the curtain wall are the sashless light and the ventilation sash (<c>docs/curtain-wall.md</c>).
    /// </summary>
    public static bool Allows(FieldFill fill) => fill is FieldFill.Fixed or FieldFill.TopHung;

    /// <summary>
    /// A ventilation sash opens outward (<c>docs/curtain-wall.md</c>).
    /// </summary>
    public static bool AllowsDirection(FieldNode field)
    {
        ArgumentNullException.ThrowIfNull(field);
        return !field.Fill.HasSash() || field.Direction == OpeningDirection.Outward;
    }

    /// <summary>The type rule against a system, null for a match. <c>docs/construction.md</c>.</summary>
    public static ValidationError? Mismatch(Construction construction, ProfileSystem system)
    {
        ArgumentNullException.ThrowIfNull(construction);
        var wall = IsCurtainWall(system);
        // Reports an error when exactly one side is a curtain wall; the key tells which side it
        // is.
        return construction.Type == ConstructionType.CurtainWall != wall
            ? new ValidationError("SystemCode", wall ? SystemOnlyKey : NotCurtainWallSystemKey, system.Code)
            : null;
    }

    /// <summary>The type rule against whatever system the construction currently has, null if
    /// it names none the catalog knows.</summary>
    public static ValidationError? Mismatch(Construction construction, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(catalog);
        var system = catalog.FindSystem(construction.SystemCode);
        return system is null ? null : Mismatch(construction, system);
    }

    /// <summary>The type rule the after state breaks, unless the before state already broke it,
    /// so a construction already referring to the wrong system can still be rewritten.</summary>
    public static ValidationError? NewMismatch(Construction before, Construction after, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(before);
        ArgumentNullException.ThrowIfNull(after);
        // Only a break the edit introduces is reported, so a construction already on a wrong
        // system can still be edited.
        return Mismatch(before, catalog) is not null ? null : Mismatch(after, catalog);
    }

    /// <summary>Template type against a system's kind, null for a match.</summary>
    public static ValidationError? TemplateMismatch(ProfileSystem system, ConstructionTemplate template)
    {
        ArgumentNullException.ThrowIfNull(system);
        return Mismatch(ConstructionTemplates.Create(template, system.Code), system);
    }

    /// <summary>
    /// The layout shape a curtain wall has (<c>docs/curtain-wall.md</c>): no threshold, no false mullions,
    /// mullions not interrupted by a transom above them, sashless lights and outward ventilation sashes
    /// only, and no division inside a field.
    /// Empty for another type.
    /// </summary>
    public static IReadOnlyList<ValidationError> ShapeErrors(Construction construction)
    {
        ArgumentNullException.ThrowIfNull(construction);
        var errors = new List<ValidationError>();
        if (construction.Type != ConstructionType.CurtainWall)
            return errors;

        if (construction.HasThreshold)
            errors.Add(new ValidationError(nameof(Construction.HasThreshold), "Validation_CurtainWall_NoThreshold"));
        Visit(construction.Root, underTransom: false, errors);

        // Fields inside a sash are skipped; fill, direction and division are checked only on
        // fields of the grid itself.
        foreach (var field in construction.Fields.Where(f => IsFrameLevel(construction, f)))
        {
            if (!Allows(field.Fill))
                errors.Add(new ValidationError(field.Id.ToString(), "Validation_CurtainWall_Fill"));
            else if (!AllowsDirection(field))
                errors.Add(new ValidationError(field.Id.ToString(), "Validation_CurtainWall_VentOutward"));
            if (field.Inner is not null)
                errors.Add(new ValidationError(field.Id.ToString(), "Validation_CurtainWall_NoSashDivision"));
        }

        return errors;
    }

    /// <summary>
    /// A field sitting directly in the frame rather than inside a sash.
    /// </summary>
    private static bool IsFrameLevel(Construction construction, FieldNode field) =>
        construction.FindSashOwner(field.Id) is null;

    private static void Visit(ConstructionNode node, bool underTransom, List<ValidationError> errors)
    {
        if (node is not SplitNode split)
            return;
        // A false mullion is reported on its own and then not also as an interrupted mullion.
        if (split.Divider == DividerKind.FalseMullion)
            errors.Add(new ValidationError(split.Id.ToString(), "Validation_CurtainWall_NoStulp"));
        else if (split.Orientation == SplitOrientation.Vertical && underTransom)
            errors.Add(new ValidationError(split.Id.ToString(), "Validation_CurtainWall_MullionInterrupted"));

        // Once under a horizontal split, every vertical split below is an interrupted mullion,
        // since mullions must run full height.
        var nested = underTransom || split.Orientation == SplitOrientation.Horizontal;
        Visit(split.First, nested, errors);
        Visit(split.Second, nested, errors);
    }
}
