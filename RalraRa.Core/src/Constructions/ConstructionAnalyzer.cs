/*
 * Validates a construction against the catalog and returns an analysis holding the resolved
 * profile system, the computed geometry and every error found. Analyze runs the outer size,
 * catalog code, field and stulp checks first, and all of their errors are kept. It then looks up
 * the system, checks the contour and the curtain-wall match, resolves the profiles and checks the
 * sliding frame match. Each of those stages can stop early, and the analysis is then returned
 * without geometry. Only when all of them pass are the tracks checked, the geometry calculated,
 * and divider positions and field and sash sizes checked. Every private validator appends to one
 * shared list, so several problems are reported in a single pass.
 */
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Geometry;

namespace RalraRa.Core.Constructions;

/// <summary>
/// Проверка конструкции целиком: параметры ↔ геометрия.
/// 
/// Сначала проверяются наружные размеры, коды каталога, поля и штульпы, затем
/// форма контура и профили; если они годны, строится геометрия
/// (<see cref="DividerGeometry"/>, <see cref="FieldGeometry"/>) и проверяются
/// положения импостов и размеры полей и створок.
/// </summary>
public static class ConstructionAnalyzer
{
    /// <summary>
    /// Curtain walls take their limit from CurtainWalls. Every other type shares MaxOuterSizeMm.
    /// </summary>
    public static decimal MaxWidthMm(ConstructionType type)
        => type == ConstructionType.CurtainWall ? CurtainWalls.MaxWidthMm : MaxOuterSizeMm;

    public static decimal MaxHeightMm(ConstructionType type)
        => type == ConstructionType.CurtainWall ? CurtainWalls.MaxHeightMm : MaxOuterSizeMm;

    /// <summary>
    /// This minimum applies to width and height for every type, curtain walls included.
    /// </summary>
    public const decimal MinOuterSizeMm = 200m;

    public const decimal MaxOuterSizeMm = 6000m;

    /// <summary>
    /// Проверки формы контура, не требующие геометрии конструкции. Входят и в
    /// <see cref="Analyze"/>, и в каталог заготовок: контур нельзя сохранить негодным.
    /// </summary>
    public static IReadOnlyList<ValidationError> ShapeErrors(Construction construction)
    {
        ArgumentNullException.ThrowIfNull(construction);
        // Конструкция без контура — обычная прямоугольная.
        ConstructionShape? shape = construction.Shape;
        if (shape is null) return [];
        // A curtain wall cannot take a contour. This single error replaces the shape's
        // own validation.
        if (construction.Type is ConstructionType.CurtainWall)
            return [new ValidationError("Shape", "Validation_Shape_Type")];
        // The contour is judged against the construction's own outer size, even when that size is
        // out of range. ValidateOuter reports the size problem separately.
        return shape.Validate(construction.WidthMm, construction.HeightMm);
    }

    /// <summary>
    /// System is null only when the system code is unknown. Geometry is null whenever any early
    /// stage fails. A non-null geometry can still come with errors, because the outer, stulp and
    /// track checks never stop the analysis.
    /// </summary>
    public static ConstructionAnalysis Analyze(Construction construction, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(catalog);
        var errors = new List<ValidationError>();

        ValidateOuter(construction, catalog, errors);
        ValidateStulps(construction, errors);
        // These curtain-wall errors are collected before the system lookup, so they are reported
        // even when the system code is unknown.
        errors.AddRange(CurtainWalls.ShapeErrors(construction));

        ProfileSystem? system = catalog.FindSystem(construction.SystemCode);
        if (system is null)
        {
            errors.Add(new ValidationError("SystemCode", "Validation_Construction_SystemNotFound", construction.SystemCode));
            // Without a system, neither profiles nor geometry can be built, so both are returned
            // as null.
            return new ConstructionAnalysis(null, null, errors);
        }

        // The contour is checked only once a system is found. Geometry is never built from an
        // invalid contour.
        IReadOnlyList<ValidationError> shapeErrors = ShapeErrors(construction);
        if (shapeErrors is { Count: > 0 })
        {
            errors.AddRange(shapeErrors);
            return new ConstructionAnalysis(system, null, errors);
        }

        ValidationError? curtainWallMismatch = CurtainWalls.Mismatch(construction, system);
        if (curtainWallMismatch is not null)
        {
            errors.Add(curtainWallMismatch);
            return new ConstructionAnalysis(system, null, errors);
        }

        // Resolve writes its own errors into the shared list and returns null on failure. In that
        // case the analysis ends without geometry.
        ConstructionProfiles? profiles = ConstructionProfiles.Resolve(construction, system, errors);
        if (profiles is null)
            return new ConstructionAnalysis(system, null, errors);

        ValidationError? framingMismatch = SlidingFrames.Mismatch(construction, profiles.Frame);
        if (framingMismatch is not null)
        {
            errors.Add(framingMismatch);
            return new ConstructionAnalysis(system, null, errors);
        }

        // Track errors are recorded but do not stop the geometry calculation.
        ValidateTracks(construction, profiles.Frame, errors);

        // The geometry is calculated even when the list already holds size, catalog code or stulp
        // errors, because those stages do not return early.
        ConstructionGeometry geometry = ConstructionCalculator.Calculate(construction, system, profiles);
        ValidateGeometry(system, geometry, errors);

        return new ConstructionAnalysis(system, geometry, errors);
    }

    private static void ValidateOuter(Construction construction, ConstructionCatalog catalog, List<ValidationError> errors)
    {
        // For example, a window 150 mm wide gets a Validation_Range error carrying 200 and 6000 as
        // its bounds, while 250 mm passes.
        decimal maxWidth = MaxWidthMm(construction.Type);
        decimal maxHeight = MaxHeightMm(construction.Type);

        if (construction.WidthMm < MinOuterSizeMm || construction.WidthMm > maxWidth)
            errors.Add(new ValidationError(nameof(Construction.WidthMm), "Validation_Range", MinOuterSizeMm, maxWidth));
        if (construction.HeightMm < MinOuterSizeMm || construction.HeightMm > maxHeight)
            errors.Add(new ValidationError(nameof(Construction.HeightMm), "Validation_Range", MinOuterSizeMm, maxHeight));

        // A null color code is accepted. Only a code that is set but missing from the catalog is
        // an error.
        if (construction.ColorCode is not null && catalog.FindColor(construction.ColorCode) is null)
            errors.Add(new ValidationError(nameof(Construction.ColorCode), "Validation_Construction_ColorNotFound", construction.ColorCode));

        // Метиз с кодом, которого нет в каталоге.
        foreach (HardwareKind kind in HardwareNeeds.Of(construction))
        {
            // A null HardwareCodes map and a missing kind both give a null code, which is skipped.
            // Only a code that is set but unknown to the catalog is reported.
            string? code = construction.HardwareCodes?.GetValueOrDefault(kind);
            if (code is not null && catalog.FindHardware(code) is null)
                errors.Add(new ValidationError(nameof(Construction.HardwareCodes), "Validation_Construction_HardwareNotFound", kind, code));
        }

        // Резиновые уплотнения — тоже метиз, по тому же правилу.
        foreach (string code in MaterialUsage.GasketCodes(construction)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Where(c => catalog.FindHardware(c) is null))
        {
            // Distinct ignores case, so the same gasket code written in different casing is
            // reported only once. The error is filed under HardwareCodes with the Gasket kind.
            errors.Add(new ValidationError(nameof(Construction.HardwareCodes), "Validation_Construction_HardwareNotFound", HardwareKind.Gasket, code));
        }

        // Код армировки по каждому профилю, для которого он задан в конструкции.
        foreach (string profileCode in ReinforcementPins.ProfileCodes(construction))
        {
            // Profiles with no pin, or with a null pin, are skipped. Only a set code that the
            // catalog lacks is reported.
            if (!ReinforcementPins.TryGet(construction, profileCode, out string? pin)
                || pin is null) continue;
            if (catalog.FindReinforcement(pin) is null)
                errors.Add(new ValidationError(nameof(Construction.ReinforcementCodes),
                    "Validation_Construction_ReinforcementNotFound", profileCode, pin));
        }

        foreach (FieldNode field in construction.Fields)
        {
            // The glass code is looked up only for glazed fields, so a glass code left on an
            // unglazed field raises no error.
            if (field.GlassCode is not null && MaterialUsage.IsGlazed(field) && catalog.FindGlass(field.GlassCode) is null)
                errors.Add(new ValidationError(field.Id.ToString(), "Validation_Construction_GlassNotFound", field.GlassCode));

            if (field.Inner is SplitNode)
            {
                // Внутренняя секция — только в створке, и все её поля — глухие.
                bool misplaced = !field.Fill.HasSash()
                    || field.Inner.DescendantsAndSelf().Any(n => n is FieldNode f && (f.Fill != FieldFill.Fixed || f.Inner is not null));
                // Misplaced means the field has no sash, or any field inside its inner split is
                // not Fixed or has an inner split of its own. For example, a sash split into two
                // fixed panes passes, but the same split with one Turn pane fails.
                if (misplaced)
                    errors.Add(new ValidationError(field.Id.ToString(), "Validation_Construction_InnerOnlyFixed"));
            }

            // Полотно двери — только в двери.
            if (field.Fill == FieldFill.DoorLeaf && construction.Type != ConstructionType.Door)
                errors.Add(new ValidationError(field.Id.ToString(), "Validation_Construction_DoorLeafOnlyInDoor"));
            // Раздвижная створка — только в раздвижной конструкции.
            if (field.Fill.IsSliding() && construction.Type != ConstructionType.Sliding)
                errors.Add(new ValidationError(field.Id.ToString(), "Validation_Construction_SlidingOnlyInSliding"));
            else if (construction.Type == ConstructionType.Sliding && field.Fill.HasSash() && !field.Fill.IsSliding())
                // В раздвижной конструкции створки — только раздвижные.
                errors.Add(new ValidationError(field.Id.ToString(), "Validation_Construction_SlidingFill"));
        }
    }

    /// <summary>
    /// Штульп — вертикальное деление между двумя створками: активной и пассивной.
    /// </summary>
    private static void ValidateStulps(Construction construction, List<ValidationError> errors)
    {
        // The stulps are materialised once, so the Except below and the loop that follows both
        // work on the same set.
        List<SplitNode> stulps = construction.Stulps.ToList();

        foreach (SplitNode split in construction.Nodes.OfType<SplitNode>()
            .Where(s => s.Divider == DividerKind.FalseMullion)
            .Except(stulps))
        {
            // Splits with a FalseMullion divider that are absent from construction.Stulps get this
            // error.
            errors.Add(new ValidationError(split.Id.ToString(), "Validation_Stulp_VerticalOnly"));
        }

        foreach (SplitNode split in stulps)
        {
            // The local helper binds the current split's id, so every error from this iteration is
            // filed under the same stulp.
            void Error(string key) => errors.Add(new ValidationError(split.Id.ToString(), key));

            // С обеих сторон штульпа — створки.
            if (split.First is not FieldNode first || split.Second is not FieldNode second
                || !first.Fill.HasSash() || !second.Fill.HasSash())
            {
                Error("Validation_Stulp_NeedsTwoSashes");
                // The remaining checks read the fill, hinge and direction of both sides, and these
                // exist only when both sides are fields.
                continue;
            }

            // Пассивная — только поворотная или полотно двери; активная — не откидная и не раздвижная.
            (FieldNode active, FieldNode passive) = split.FirstIsPassive ? (second, first) : (first, second);
            // The last clause compares two booleans, so either both sides are door leaves or
            // neither is. For example, a Turn passive with a TiltTurn active passes, while a Turn
            // passive with a DoorLeaf active fails.
            if (passive.Fill is not (FieldFill.Turn or FieldFill.DoorLeaf)
                || active.Fill is FieldFill.Tilt or FieldFill.TopHung or FieldFill.Sliding or FieldFill.LiftSliding
                || active.Fill == FieldFill.DoorLeaf != (passive.Fill == FieldFill.DoorLeaf))
                Error("Validation_Stulp_Fill");

            // Петли — по краям проёма: у первой створки слева, у второй справа.
            if (first.Hinge != HingeSide.Left || second.Hinge != HingeSide.Right)
                Error("Validation_Stulp_Hinges");

            // These checks are independent, so one stulp can collect the fill, hinge and direction
            // errors at the same time.
            if (first.Direction != second.Direction)
                Error("Validation_Stulp_Direction");
        }
    }

    /// <summary>
    /// Раздвижная створка ездит по полоске направляющей профиля: номер полоски задаётся
    /// в конструкции и обязан лежать в пределах дорожки выбранного профиля.
    /// </summary>
    private static void ValidateTracks(Construction construction, Profile frame, List<ValidationError> errors)
    {
        // A frame with no TrackCount counts as having zero tracks, so every sliding field on it
        // fails. With a TrackCount of 2, tracks 0 and 1 are valid, and 2 or -1 are reported.
        int tracks = frame.TrackCount ?? 0;
        foreach (FieldNode field in construction.Fields
            .Where(f => f.Fill.IsSliding())
            .Where(f => f.Track < 0 || f.Track >= tracks))
        {
            errors.Add(new ValidationError(field.Id.ToString(), "Validation_Construction_SlidingTrack", frame.Code, tracks));
        }
    }

    /// <summary>
    /// Створка произвольной формы: допустимое заполнение, без деления и штульпа, уклон не больше
    /// <see cref="ProfileSystem.MaxShapedSashSlopeDeg"/>; у поворотной и поворотно-откидной — боковой размер
    /// со стороны петель не меньше <see cref="ProfileSystem.MinShapedSashSideMm"/>.
    /// </summary>
    private static void ValidateShapedSash(ProfileSystem system, FieldGeometry field, PolygonMm outer,
        List<ValidationError> errors)
    {
        string id = field.Field.Id.ToString();

        if (!ConstructionShape.AllowsSashFill(field.Field.Fill))
            errors.Add(new ValidationError(id, "Validation_Shape_SashFill"));
        if (field.Field.Inner is not null)
            errors.Add(new ValidationError(id, "Validation_Shape_SashDivided"));
        // A FalseMullion edge on either side means the sash sits against a stulp.
        if (field.Edges.Left.Kind == FieldEdgeKind.FalseMullion
            || field.Edges.Right.Kind == FieldEdgeKind.FalseMullion)
            errors.Add(new ValidationError(id, "Validation_Shape_SashStulp"));

        if (field.Field.Fill is FieldFill.Turn or FieldFill.TiltTurn)
        {
            // For a turn or tilt-turn sash, the side height is taken on the hinge side: right when the hinge is
            // on the right, otherwise left.
            decimal side = outer.SideHeight(field.Field.Hinge == HingeSide.Right);
            // The unrounded side height is compared with the limit. It is rounded to 0.1 mm only
            // for the message.
            if (side < system.MinShapedSashSideMm)
                errors.Add(new ValidationError(id, "Validation_Shape_SashHingeSide", Math.Round(side, 1), system.MinShapedSashSideMm));
        }

        // Уклон — тем же округлением, что и в остальных расчётах формы.
        decimal slope = ShapeMath.RoundAngle(outer.SteepestSlopeDeg);
        // The rounded slope is the value compared, so a slope just above the limit can pass once
        // rounding brings it down to the limit.
        if (slope > system.MaxShapedSashSlopeDeg)
            errors.Add(new ValidationError(id, "Validation_Shape_SashSlope", slope, system.MaxShapedSashSlopeDeg));

        RectMm bounds = outer.Bounds;
        // Shaped sashes use their bounding rectangle and always take the ordinary sash maximums,
        // whatever their fill. Rectangular sashes instead pick door or sliding maximums by fill.
        if (bounds.Width < system.MinSashWidthMm || bounds.Width > system.MaxSashWidthMm)
            errors.Add(new ValidationError(id, "Validation_Construction_SashWidth",
                Math.Round(bounds.Width, 1), system.MinSashWidthMm, system.MaxSashWidthMm));
        if (bounds.Height < system.MinSashHeightMm || bounds.Height > system.MaxSashHeightMm)
            errors.Add(new ValidationError(id, "Validation_Construction_SashHeight",
                Math.Round(bounds.Height, 1), system.MinSashHeightMm, system.MaxSashHeightMm));
    }

    private static void ValidateGeometry(ProfileSystem system, ConstructionGeometry geometry, List<ValidationError> errors)
    {
        foreach (DividerGeometry divider in geometry.AllDividers)
        {
            // A divider that ends at a corner is still checked for its position, so it can produce
            // two errors.
            if (divider.EndsAtCorner)
                errors.Add(new ValidationError(divider.Split.Id.ToString(), "Validation_Shape_DividerAtCorner"));

            decimal position = divider.Split.PositionMm;
            // The message bounds are rounded inward. For example, an allowed range of 412.3 to
            // 987.6 is shown as 413 to 987, so both shown values are themselves allowed.
            if (position < divider.MinPositionMm || position > divider.MaxPositionMm)
                errors.Add(new ValidationError(divider.Split.Id.ToString(), "Validation_Construction_SplitPosition",
                    Math.Ceiling(divider.MinPositionMm), Math.Floor(divider.MaxPositionMm)));
        }

        foreach (FieldGeometry field in geometry.Fields)
        {
            decimal minField = system.MinFieldSizeMm;

            if (field.Light.Width < minField || field.Light.Height < minField)
            {
                errors.Add(new ValidationError(field.Field.Id.ToString(), "Validation_Construction_FieldTooSmall", minField));
                // Sash checks are skipped for a field whose light is already too small, so each
                // field gets at most one size error from this step.
                continue;
            }

            // Fields without a sash need no further checks.
            if (field.Sash is null)
                continue;

            // Створка произвольной формы: контроль габаритов — по описанному
            // прямоугольнику контура.
            if (field.Sash.OuterShape is { } sash)
            {
                ValidateShapedSash(system, field, sash, errors);
                // The continue keeps the rectangular sash limits below from also applying to a
                // shaped sash.
                continue;
            }

            // Максимумы — свои для полотна двери, раздвижной и обычной створки.
            (decimal maxSashWidth, decimal maxSashHeight) = field.Field.Fill switch
            {
                FieldFill.DoorLeaf => (system.MaxDoorLeafWidthMm, system.MaxDoorLeafHeightMm),
                FieldFill.Sliding or FieldFill.LiftSliding => (system.MaxSlidingSashWidthMm, system.MaxSlidingSashHeightMm),
                _ => (system.MaxSashWidthMm, system.MaxSashHeightMm),
            };

            // Створка — по наружному контуру.
            RectMm sashOuter = field.Sash.Outer;
            // Unlike the shaped-sash path, the raw width and height go into the message without
            // rounding.
            if (sashOuter.Width < system.MinSashWidthMm || sashOuter.Width > maxSashWidth)
                errors.Add(new ValidationError(field.Field.Id.ToString(), "Validation_Construction_SashWidth",
                    sashOuter.Width, system.MinSashWidthMm, maxSashWidth));
            if (sashOuter.Height < system.MinSashHeightMm || sashOuter.Height > maxSashHeight)
                errors.Add(new ValidationError(field.Field.Id.ToString(), "Validation_Construction_SashHeight",
                    sashOuter.Height, system.MinSashHeightMm, maxSashHeight));

            // In a divided sash each pane's light must reach the minimum field size. In an
            // undivided sash only the glass must have positive width and height.
            if (field.IsDivided)
            {
                errors.AddRange(field.Panes
                    .Where(p => p.Light.Width < minField || p.Light.Height < minField)
                    .Select(p => new ValidationError(p.Field.Id.ToString(), "Validation_Construction_FieldTooSmall", minField)));
            }
            else if (field.Glass.Width <= 0m || field.Glass.Height <= 0m)
            {
                // Non-positive glass is reported with the same too-small key and minimum as a
                // small light.
                errors.Add(new ValidationError(field.Field.Id.ToString(), "Validation_Construction_FieldTooSmall", minField));
            }
        }
    }
}
