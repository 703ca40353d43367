/*
 * Lists the metal cassette of a curtain wall in the bill of materials and does nothing when the
 * geometry has no curtain wall; the frame and divider rules return early in exactly that case. The
 * wall's rule issues are passed on as warnings first. Each wall member then yields three profile
 * lines, and each field with a vent frame yields four mitred frame bars.
 */
using RalraRa.Core.Constructions;

namespace RalraRa.Core.Bom;

/// <summary>
/// The metal cassette: mullions, transoms, caps and pressure plates, plus the frames of
/// the vent openings in the field grid.
/// </summary>
public sealed class CurtainWallRule : IBomRule
{
    public void Apply(BomContext context, BomBuilder builder)
    {
        var wall = context.Geometry.CurtainWall;
        if (wall is null)
            return;

        foreach (var issue in wall.RuleIssues)
            builder.Warn(issue.MessageKey, issue.Args);

        foreach (var member in wall.Members)
        {
            var vertical = member.Orientation == SplitOrientation.Vertical;

            // Every cassette part is square-cut at 90° on both ends, carries the member's number
            // and no side, and is cut to the length given, with no weld allowance added.
            void Part(BomElement element, Catalog.Profile profile, decimal length) =>
                builder.AddProfile(
                    BomGroup.Profiles, element, member.Number,
                    MemberSides.None, profile, length, 90m, 90m);

            // A vertical member yields CurtainMullion, MullionPressurePlate and MullionCap; any
            // other orientation yields the transom counterparts.
            Part(vertical ? BomElement.CurtainMullion : BomElement.CurtainTransom,
                member.Profile, member.LengthMm);
            Part(vertical ? BomElement.MullionPressurePlate : BomElement.TransomPressurePlate,
                member.PressurePlate.Profile, member.PressurePlate.LengthMm);
            Part(vertical ? BomElement.MullionCap : BomElement.TransomCap,
                member.Cap.Profile, member.Cap.LengthMm);
        }

        foreach (var field in context.Fields)
        {
            var frame = field.Geometry.VentFrame;
            if (frame is null)
                continue;

            // Top and bottom are cut to the frame's outer width and left and right to its outer
            // height, all mitred 45° with no weld allowance added.
            builder.AddProfile(
                BomGroup.Profiles, BomElement.VentFrame, field.Number,
                MemberSides.Top, frame.Profile, frame.Outer.Width, 45m, 45m);
            builder.AddProfile(
                BomGroup.Profiles, BomElement.VentFrame, field.Number,
                MemberSides.Bottom, frame.Profile, frame.Outer.Width, 45m, 45m);
            builder.AddProfile(
                BomGroup.Profiles, BomElement.VentFrame, field.Number,
                MemberSides.Left, frame.Profile, frame.Outer.Height, 45m, 45m);
            builder.AddProfile(
                BomGroup.Profiles, BomElement.VentFrame, field.Number,
                MemberSides.Right, frame.Profile, frame.Outer.Height, 45m, 45m);
        }
    }
}
