/*
 * Create chooses, per catalogued template, a tuple of construction type, width, height, threshold
 * flag and a root node tree. It then attaches a top shape only for the trapezoid and gable
 * templates and assembles the Construction from those values. The trees are built by local
 * functions: Sash and Slide make leaf fields, and Grid nests splits into curtain-wall columns and
 * rows. Because those functions capture glassCode, every field in every template gets the same
 * glass code. Any template value outside the switch throws ArgumentOutOfRangeException.
 */
namespace RalraRa.Core.Constructions;

/// <summary>
/// The library of common constructions — ready-made trees for windows, doors, sliding units, curtain walls and
/// shaped windows. A template is a starting point to adjust on the plan and in the parameters.
/// </summary>
public static class ConstructionTemplates
{
    /// <summary>Creates a ready-made construction of the catalogued template for the system and colour (<paramref name="glassCode"/> is set on every field).</summary>
    public static Construction Create(ConstructionTemplate template, string systemCode, string? colorCode = null, string? glassCode = null)
    {
        // Only systemCode is required; colorCode and glassCode may stay null and are copied
        // through unchanged.
        ArgumentNullException.ThrowIfNull(systemCode);
        // The casts to ConstructionNode give every switch arm one common tuple type, because some
        // roots are single fields and others are splits.
        var (type, width, height, hasThreshold, root) = template switch
        {
            ConstructionTemplate.SingleSashWindow =>
                (ConstructionType.Window, 700m, 1400m, false, Sash(FieldFill.TiltTurn, HingeSide.Left)),
            ConstructionTemplate.DoubleSashWindow =>
                (ConstructionType.Window, 1400m, 1400m, false,
                    (ConstructionNode)new SplitNode
                    {
                        // Split positions are x or y offsets in part coordinates; 700 halves the
                        // 1400 mm width into two 700 mm sashes.
                        Orientation = SplitOrientation.Vertical, PositionMm = 700m,
                        First = Sash(FieldFill.Turn, HingeSide.Left),
                        Second = Sash(FieldFill.TiltTurn, HingeSide.Right),
                    }),
            ConstructionTemplate.TripleSashWindow =>
                (ConstructionType.Window, 2100m, 1400m, false,
                    (ConstructionNode)new SplitNode
                    {
                        // The nested split's 1400 is measured from the left jamb of the whole 2100
                        // mm part, not from the first split, so the three columns are 700 mm each.
                        Orientation = SplitOrientation.Vertical, PositionMm = 700m,
                        First = Sash(FieldFill.TiltTurn, HingeSide.Left),
                        Second = new SplitNode
                        {
                            Orientation = SplitOrientation.Vertical, PositionMm = 1400m,
                            First = Sash(FieldFill.Fixed, HingeSide.Left),
                            Second = Sash(FieldFill.TiltTurn, HingeSide.Right),
                        },
                    }),
            ConstructionTemplate.BalconyDoor =>
                (ConstructionType.Door, 800m, 2200m, false, Sash(FieldFill.TiltTurn, HingeSide.Left)),
            ConstructionTemplate.WindowWithFanlight =>
                (ConstructionType.Window, 1400m, 1800m, false,
                    (ConstructionNode)new SplitNode
                    {
                        // The Second branch is split again at 700 mm, halving the 1400 mm width
                        // into a fixed field and a tilt-turn sash.
                        Orientation = SplitOrientation.Horizontal, PositionMm = 500m,
                        First = Sash(FieldFill.Tilt, HingeSide.Left),
                        Second = new SplitNode
                        {
                            Orientation = SplitOrientation.Vertical, PositionMm = 700m,
                            First = Sash(FieldFill.Fixed, HingeSide.Left),
                            Second = Sash(FieldFill.TiltTurn, HingeSide.Right),
                        },
                    }),
            ConstructionTemplate.DoubleSashStulp =>
                (ConstructionType.Window, 1400m, 1400m, false,
                    (ConstructionNode)new SplitNode
                    {
                        Orientation = SplitOrientation.Vertical, PositionMm = 700m,
                        Divider = DividerKind.FalseMullion,      // the pair with a cover strip (a stulp instead of a mullion)
                        FirstIsPassive = true,                   // the right sash is primary, the left passive
                        First = Sash(FieldFill.Turn, HingeSide.Left),
                        Second = Sash(FieldFill.TiltTurn, HingeSide.Right),
                    }),
            ConstructionTemplate.EntranceDoor =>
                (ConstructionType.Door, 1000m, 2200m, true, Sash(FieldFill.DoorLeaf, HingeSide.Left, OpeningDirection.Outward)),
            ConstructionTemplate.SlidingLeftFixedRight =>
                (ConstructionType.Sliding, 3000m, 2400m, false,
                    (ConstructionNode)new SplitNode
                    {
                        // 1500 halves the 3000 mm width, giving two equal leaves.
                        Orientation = SplitOrientation.Vertical, PositionMm = 1500m,
                        First = Slide(SlideDirection.Right),                          // the left leaf slides right
                        Second = Sash(FieldFill.Fixed, HingeSide.Left, OpeningDirection.Inward),
                    }),
            ConstructionTemplate.SlidingRightFixedLeft =>
                (ConstructionType.Sliding, 3000m, 2400m, false,
                    (ConstructionNode)new SplitNode
                    {
                        // This is the mirror of the previous template: the fixed field is on the
                        // left and the sliding leaf is on the right.
                        Orientation = SplitOrientation.Vertical, PositionMm = 1500m,
                        First = Sash(FieldFill.Fixed, HingeSide.Left, OpeningDirection.Inward),
                        Second = Slide(SlideDirection.Left),                          // the right leaf slides left
                    }),
            ConstructionTemplate.CurtainWall2x2 =>
                (ConstructionType.CurtainWall, 2400m, 3000m, false,
                    Grid([1200m], [1500m], false)),                                   // 4 fields
            ConstructionTemplate.CurtainWall3x2 =>
                (ConstructionType.CurtainWall, 3600m, 3000m, false,
                    Grid([1200m, 2400m], [1500m], false)),                            // 6 fields
            ConstructionTemplate.CurtainWall3x3 =>
                (ConstructionType.CurtainWall, 3600m, 4200m, false,
                    Grid([1200m, 2400m], [1400m, 2800m], false)),                     // 9 fields
            ConstructionTemplate.CurtainWall3x2Vent =>
                (ConstructionType.CurtainWall, 3600m, 3000m, false,
                    Grid([1200m, 2400m], [1500m], true)),                             // 6 fields, a central top-hung one
            ConstructionTemplate.TrapezoidWindow =>
                (ConstructionType.Window, 1380m, 1550m, false,
                    (ConstructionNode)new SplitNode                                    // distorted outline via Shape
                    {
                        // 690 halves the 1380 mm width, and only the right half is divided again
                        // by a horizontal split at 550 mm.
                        Orientation = SplitOrientation.Vertical, PositionMm = 690m,
                        First = Sash(FieldFill.Fixed, HingeSide.Left),
                        Second = new SplitNode
                        {
                            Orientation = SplitOrientation.Horizontal, PositionMm = 550m,
                            First = Sash(FieldFill.Fixed, HingeSide.Left),
                            Second = Sash(FieldFill.TiltTurn, HingeSide.Right),
                        },
                    }),
            ConstructionTemplate.GableWindow =>
                (ConstructionType.Window, 1600m, 1600m, false,
                    (ConstructionNode)new SplitNode                                    // distorted outline via Shape
                    {
                        // The vertical split at 800 mm falls under the gable ridge, which the
                        // shape below places at width / 2.
                        Orientation = SplitOrientation.Horizontal, PositionMm = 700m,
                        First = Sash(FieldFill.Fixed, HingeSide.Left),
                        Second = new SplitNode
                        {
                            Orientation = SplitOrientation.Vertical, PositionMm = 800m,
                            First = Sash(FieldFill.TiltTurn, HingeSide.Left),
                            Second = Sash(FieldFill.TiltTurn, HingeSide.Right),
                        },
                    }),
            _ => throw new ArgumentOutOfRangeException(nameof(template), template, null),
        };
        // For the trapezoid, Trapezoid(1380, 800, 1550, 270) gives the points (0, 800), (1110,
        // 1550) and (1380, 1550); the flat 270 mm lies on the higher right side. For the gable,
        // Gable(1600, 1000, 800, 1600) gives (0, 1000), (800, 1600) and (1600, 1000). Every other
        // template gets a null Shape.
        var shape = template switch
        {
            ConstructionTemplate.TrapezoidWindow => ConstructionShape.Trapezoid(width, 800m, height, 270m),
            ConstructionTemplate.GableWindow => ConstructionShape.Gable(width, 1000m, width / 2m, height),
            _ => null,
        };
        // The local functions below are only called while the switch above runs, so every node
        // already exists by this point.
        return new Construction
        {
            Shape = shape,
            Type = type,
            SystemCode = systemCode,
            ColorCode = colorCode,
            WidthMm = width,
            HeightMm = height,
            HasThreshold = hasThreshold,
            Root = root,
        };

        // Each call returns a new FieldNode; the direction defaults to inward unless the caller
        // passes outward.
        FieldNode Sash(FieldFill fill, HingeSide hinge, OpeningDirection direction = OpeningDirection.Inward)
            => new() { Fill = fill, Hinge = hinge, Direction = direction, GlassCode = glassCode };

        // Sliding leaves set only the fill, the slide direction and the glass; hinge and opening
        // direction keep the FieldNode defaults.
        FieldNode Slide(SlideDirection to) => new() { Fill = FieldFill.Sliding, SlideTo = to, GlassCode = glassCode };

        // Mullions are vertical split positions and transoms are horizontal ones, both absolute in
        // the part; m mullions and n transoms produce (m + 1) × (n + 1) fixed fields, for example
        // 3 × 3 = 9 for CurtainWall3x3.
        ConstructionNode Grid(decimal[] mullions, decimal[] transoms, bool ventilationHopper)
        {
            // Row builds one column as a right-leaning chain. With transoms [1400, 2800] it gives
            // a split at 1400 whose First is a field and whose Second is a split at 2800 holding
            // two fields, so three fields in all.
            ConstructionNode Row(int i)
            {
                // This is the recursion end: after the last transom, the remaining strip becomes a
                // single fixed field.
                if (i == transoms.Length)
                    return Sash(FieldFill.Fixed, HingeSide.Left);
                return new SplitNode
                {
                    Orientation = SplitOrientation.Horizontal, PositionMm = transoms[i],
                    First = Sash(FieldFill.Fixed, HingeSide.Left),
                    Second = Row(i + 1),
                };
            }

            // Column chains the mullions the same way. Each column calls Row(0) afresh, so no
            // field node is shared between columns.
            ConstructionNode Column(int j)
            {
                // After the last mullion, the rightmost strip is a full column of rows.
                if (j == mullions.Length)
                    return Row(0);
                return new SplitNode
                {
                    Orientation = SplitOrientation.Vertical, PositionMm = mullions[j],
                    First = Row(0), Second = Column(j + 1),
                };
            }

            // The hopper path below needs at least two mullions and one transom; with fewer, one
            // of its casts to SplitNode throws InvalidCastException.
            var column = Column(0);
            // The path goes from the root split's Second (Column(1)) to its First (the second
            // column's Row(0)) and then to that row's first field. In CurtainWall3x2Vent that is
            // the first field of the middle column, which is replaced by a top-hung outward sash.
            if (ventilationHopper)
                ((SplitNode)((SplitNode)((SplitNode)column).Second).First).First =
                    Sash(FieldFill.TopHung, HingeSide.Left, OpeningDirection.Outward);
            // The root of the grid is the first mullion split, or a single column when there are
            // no mullions.
            return column;
        }
    }
}
