/*
 * Exercises construction editing and the geometry the analyzer derives from it, using the small
 * S70 catalog from CoreCatalog. Editors change a Construction's node tree: split into mullions,
 * sash panes or stulps, remove dividers, set fills, shapes and systems. ConstructionHistory wraps
 * those edits for undo and redo. After each edit the test re-runs ConstructionAnalyzer to read
 * fields, panes and validation errors. Further tests cover the serializer round trip, hardware
 * needs and curtain-wall vent deductions.
 */
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;

namespace RalraRa.Tests.Core;

/// <summary>Editing a construction (split, remove, undo) and the geometry it draws.</summary>
public class ConstructionTests
{
    private static readonly ConstructionCatalog Catalog = CoreCatalog.Build();

    /// <summary>
    /// Fails the test with an exception when the analyzer returns no geometry, instead of passing
    /// null on.
    /// </summary>
    private static ConstructionGeometry Geometry(Construction c)
        => ConstructionAnalyzer.Analyze(c, Catalog).Geometry ?? throw new InvalidOperationException("no geometry");

    [Fact]
    public void Split_remove_and_undo_change_the_drawn_fields()
    {
        var history = new ConstructionHistory(CoreCatalog.Window());
        var field = history.Current.Fields.Single();

        // Geometry is taken from c, the construction the history hands to the edit, not from a
        // captured copy.
        history.Execute(c => ConstructionEditor.SplitField(c, Geometry(c), field.Id, SplitOrientation.Vertical));
        var split = (SplitNode)history.Current.Root;
        // The mullion runs through the middle of the frame's light: 60 mm frame on a 700 mm window.
        Assert.Equal(350m, split.PositionMm);
        var fields = Geometry(history.Current).Fields;
        Assert.Equal(2, fields.Count);
        // The left field's light ends where the right one begins or earlier, so the mullion leaves
        // no overlap.
        Assert.True(fields[0].Light.Right <= fields[1].Light.X);
        // The new field carries the TiltTurn fill the single-sash window starts with.
        Assert.Equal(FieldFill.TiltTurn, ((FieldNode)split.Second).Fill);
        Assert.NotEqual(split.First.Id, split.Second.Id);

        // RemoveDivider returns null when it refuses, as the stulp test shows, so non-null means
        // the mullion is gone.
        history.Execute(c => Assert.NotNull(ConstructionEditor.RemoveDivider(c, split.Id)));
        Assert.Single(Geometry(history.Current).Fields);

        // The first Undo restores the split state, the second the original single field with its
        // original id. Redo then reapplies the split.
        Assert.True(history.Undo());
        Assert.Equal(2, Geometry(history.Current).Fields.Count);
        Assert.True(history.Undo());
        Assert.Equal(field.Id, history.Current.Root.Id);
        Assert.True(history.Redo());
        Assert.IsType<SplitNode>(history.Current.Root);
    }

    [Fact]
    public void A_pane_split_inside_a_sash_stays_in_the_sash_and_survives_the_file()
    {
        var c = CoreCatalog.Window();
        var field = c.Fields.Single();
        // SplitSash divides the glass inside the sash. Its First child is one of the two panes.
        var inner = ConstructionEditor.SplitSash(c, Geometry(c), field.Id, SplitOrientation.Horizontal);
        var pane = (FieldNode)inner.First;

        // A pane of the sash is split within the sash, not in the frame.
        ConstructionEditor.SplitField(c, Geometry(c), pane.Id, SplitOrientation.Vertical);
        Assert.Same(field, c.Root);
        Assert.Same(field, c.FindSashOwner(pane.Id));
        // Splitting one of two panes gives three panes, yet the frame still holds one field.
        Assert.Equal(3, Geometry(c).Fields.Single().Panes.Count);

        // The round trip must keep every node id in the same order, the glass code and the pane
        // layout.
        var read = ConstructionSerializer.Deserialize(ConstructionSerializer.Serialize(c));
        Assert.Equal(c.Nodes.Select(n => n.Id), read.Nodes.Select(n => n.Id));
        Assert.Equal("G4", read.Fields.Last().GlassCode);
        Assert.Equal(3, Geometry(read).Fields.Single().Panes.Count);
    }

    [Fact]
    public void Removing_a_mullion_loses_the_sashes_and_is_blocked_by_a_stulp_beside_it()
    {
        var c = CoreCatalog.Window();
        var mullion = ConstructionEditor.SplitField(c, Geometry(c), c.Fields.Single().Id, SplitOrientation.Vertical);
        // With sashes on both sides the check still allows removal but warns that sashes are lost.
        Assert.Equal(DividerRemoval.LosesSash, ConstructionEditor.CheckRemoveDivider(c, mullion.Id));

        // The stulp splits the right field, giving three fields. The mullion beside it then cannot
        // be removed, and the refused removal leaves all three fields in place.
        ConstructionEditor.SplitStulp(c, Geometry(c), mullion.Second.Id);
        Assert.Equal(DividerRemoval.BlockedByStulp, ConstructionEditor.CheckRemoveDivider(c, mullion.Id));
        Assert.Null(ConstructionEditor.RemoveDivider(c, mullion.Id));
        Assert.Equal(3, c.Fields.Count());
    }

    [Fact]
    public void A_stulp_on_a_turn_sash_makes_a_valid_pair()
    {
        // The double-sash window's left field is a turn sash; the stulp pairs it like the stulp template.
        var c = CoreCatalog.Window(ConstructionTemplate.DoubleSashWindow);
        // The double-sash template's root is a split whose First child is the turn field. The
        // stulp keeps Turn there and gives the new half TiltTurn.
        var split = ConstructionEditor.SplitStulp(c, Geometry(c), ((SplitNode)c.Root).First.Id);
        Assert.Equal((FieldFill.Turn, FieldFill.TiltTurn), (((FieldNode)split.First).Fill, ((FieldNode)split.Second).Fill));
        Assert.DoesNotContain(ConstructionAnalyzer.Analyze(c, Catalog).Errors,
            e => e.MessageKey is "Validation_Stulp_Fill" or "Validation_Construction_DoorLeafOnlyInDoor");
    }

    [Fact]
    public void A_shaped_sash_lower_than_the_system_minimum_is_refused()
    {
        var c = CoreCatalog.Window();
        // A trapezoid with sides of 1200 and 1400 mm. The change hook raises the system minimum to
        // 1350 mm, so the 1200 mm side falls short.
        ConstructionEditor.SetShape(c, ConstructionShape.Trapezoid(c.WidthMm, 1200m, 1400m));
        var catalog = CoreCatalog.Build(s => s.MinSashHeightMm = 1350m);
        Assert.Contains(ConstructionAnalyzer.Analyze(c, catalog).Errors, e => e.MessageKey == "Validation_Construction_SashHeight");
    }

    /// <summary>
    /// Turns the system into a curtain wall with default cap, pressure-plate and vent-frame
    /// profiles. Build has made five profiles by then, so their ids are 15, 16 and 17 and do not
    /// collide with ids 1 to 5.
    /// </summary>
    private static void CurtainWall(ProfileSystem s)
    {
        s.Kind = SystemKind.CurtainWall;
        foreach (var (code, role) in new[] { ("C1", ProfileRole.Cap), ("P1", ProfileRole.PressurePlate), ("V1", ProfileRole.VentFrame) })
            s.Profiles.Add(new Profile { Id = s.Profiles.Count + 10, ProfileSystemId = 1, ProfileSystem = s, Code = code, Name = code, Role = role, FaceWidthMm = 60m, IsDefault = true });
    }

    [Fact]
    public void Changing_the_system_clears_every_role_code_of_the_old_system()
    {
        // The template is built for system "OLD" and all six role codes are set to codes that S70
        // lacks. An empty error list proves ChangeSystem cleared every one of them.
        var c = ConstructionTemplates.Create(ConstructionTemplate.CurtainWall3x2, "OLD", "W", "G4");
        c.FrameProfileCode = c.MullionProfileCode = c.TransomProfileCode = "OLD-F";
        c.CapProfileCode = c.PressurePlateProfileCode = c.VentFrameProfileCode = "OLD-CAP";
        ConstructionEditor.ChangeSystem(c, "S70");
        Assert.Empty(ConstructionAnalyzer.Analyze(c, CoreCatalog.Build(CurtainWall)).Errors);
    }

    [Fact]
    public void A_turn_sash_takes_the_turn_set_or_on_a_shaped_outline_its_shaped_set()
    {
        var turn = CoreCatalog.Window(ConstructionTemplate.DoubleSashWindow).Fields.First(f => f.Fill == FieldFill.Turn);
        // The turn set is listed before the handle. On a shaped outline only the set changes, to
        // its shaped variant.
        Assert.Equal([HardwareKind.TurnSet, HardwareKind.Handle], HardwareNeeds.Of(turn, false));
        Assert.Equal([HardwareKind.TurnShapedSet, HardwareKind.Handle], HardwareNeeds.Of(turn, false, isShaped: true));
    }

    [Fact]
    public void A_shaped_tilt_turn_sash_with_a_short_hinge_side_is_refused()
    {
        // The gable's top field runs up only to the eaves at its sides.
        var c = CoreCatalog.Window(ConstructionTemplate.GableWindow);
        // The gable's top field has short sides, so a tilt-turn sash there lacks room for its
        // hinge side.
        ConstructionEditor.SetFill(c.Fields.First(), FieldFill.TiltTurn);
        Assert.Contains(ConstructionAnalyzer.Analyze(c, Catalog).Errors, e => e.MessageKey == "Validation_Shape_SashHingeSide");
    }

    [Fact]
    public void Curtain_wall_vent_glass_is_deducted_from_the_sash_outline()
    {
        var catalog = CoreCatalog.Build(s =>
        {
            CurtainWall(s);
            // SA1 comes from Build, and the hook runs before the catalog is made, so the rules
            // added here take part in the analysis.
            var sash = s.Profiles.Single(p => p.Code == "SA1");
            // The sash sits 20 mm back from the axes on each side; its glass comes 50 mm in from its outline.
            s.Rules.Add(new ProfileRule { Id = 90, Kind = ProfileRuleKind.AxisDeduction, FrameProfileId = s.Profiles.Single(p => p.Code == "V1").Id, TargetProfileId = sash.Id, ValueMm = 40m });
            s.Rules.Add(new ProfileRule { Id = 91, Kind = ProfileRuleKind.AxisGlassDeduction, FrameProfileId = sash.Id, ValueMm = 100m });
        });
        var c = ConstructionTemplates.Create(ConstructionTemplate.CurtainWall3x2Vent, "S70", "W", "G4");
        // Single asserts that the vent template has exactly one field with a sash.
        var vent = ConstructionAnalyzer.Analyze(c, catalog).Geometry!.Fields.Single(f => f.Sash is not null);
        // The 100 mm glass deduction spread over both sides gives 50 mm per edge, hence
        // Inflate(-50).
        Assert.Equal(vent.Sash!.Outer.Inflate(-50m), vent.Panes.Single().Glass);
    }

    [Fact]
    public void A_top_hung_fill_opens_outward_and_a_turn_fill_inward_again()
    {
        var field = CoreCatalog.Window().Fields.Single();
        // A top-hung fill lets the opening direction be chosen. Setting Turn afterwards resets it
        // to Inward.
        ConstructionEditor.SetFill(field, FieldFill.TopHung);
        Assert.True(CurtainWalls.AllowsDirection(field));
        ConstructionEditor.SetFill(field, FieldFill.Turn);
        Assert.Equal(OpeningDirection.Inward, field.Direction);
    }

    [Fact]
    public void Undo_keeps_the_earlier_tree_apart_from_later_edits()
    {
        var history = new ConstructionHistory(CoreCatalog.Window());
        var id = history.Current.Fields.Single().Id;
        // The edit finds the field by id inside the tree handed over. Undo then showing the
        // original TiltTurn proves the stored tree was not changed along with it.
        history.Execute(c => ConstructionEditor.SetFill(c, (FieldNode)c.Find(id)!, FieldFill.Fixed));
        Assert.True(history.Undo());
        Assert.Equal(FieldFill.TiltTurn, history.Current.Fields.Single().Fill);
    }
}
