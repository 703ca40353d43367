using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;

namespace RalraRa.Core.Bom;

/// <summary>
/// Stulps, mullions and transoms. The cutting length includes the weld allowance at both
/// ends only for welded mullion connections and never for a stulp; each butted end
/// carries its end machining.
/// </summary>
public sealed class DividerRule : IBomRule
{
    /// <summary>
    /// A divider's end machining from the catalogue's end-machining rules for the butted
    /// profile. Where that pair has no rule, the lookup falls back to the sash profile,
    /// or to the frame profile for a frame divider; an end without a butt has none.
    /// </summary>
    private static decimal? Machining(BomContext context, DividerGeometry divider, Profile? butt)
        => butt is null
            ? null
            : context.Profiles.Rule(ProfileRuleKind.EndMachining, butt, divider.Profile)
              ?? context.Profiles.Rule(ProfileRuleKind.EndMachining,
                    divider.Sash?.Profile ?? context.Profiles.Frame, divider.Profile);

    public void Apply(BomContext context, BomBuilder builder)
    {
        if (context.Geometry.CurtainWall is not null)
            return;

        // Example: a 3 mm weld allowance adds 6 mm to a welded mullion; any other joint adds
        // nothing.
        var joinExtra = context.System.MullionJoint == MullionJoint.Welded
            ? 2m * context.WeldAllowanceMm
            : 0m;

        foreach (var item in context.Dividers)
        {
            // Only a sash divider is reported for a missing rule, naming the sash profile and the
            // divider profile.
            if (item.Geometry is { IsRuleMissing: true, Sash: { } sash })
                builder.Warn("Bom_SashDividerRuleMissing",
                    sash.Profile.Code, item.Geometry.Profile.Code);
            if (item.Geometry.IsUnverified)
                builder.Warn("Bom_StulpUnverified", item.Geometry.Profile.Code);
            if (item.Geometry.IsSlopeEndUnverified)
                builder.Warn("Bom_TransomSlopeUnverified", item.Geometry.Profile.Code);

            // A stulp never takes the join extra, whatever the mullion joint.
            builder.AddProfile(
                BomGroup.Profiles,
                item.Element,
                item.Number,
                MemberSides.None,
                item.Geometry.Profile,
                item.Geometry.LengthMm
                    + (item.Geometry.IsStulp ? 0m : joinExtra),
                item.Geometry.AngleStartDeg,
                item.Geometry.AngleEndDeg,
                machiningMm: (Machining(context, item.Geometry, item.Geometry.StartButt),
                            Machining(context, item.Geometry, item.Geometry.EndButt)));
        }
    }
}
