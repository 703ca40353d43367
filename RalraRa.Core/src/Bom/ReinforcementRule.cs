namespace RalraRa.Core.Bom;

using RalraRa.Core.Catalog;

using RalraRa.Core.Constructions;

/// <summary>The steel reinforcement inside profile members. Each profile piece takes the reinforcement
/// pinned for its profile code in the construction, else the one set on the profile itself; it is cut
/// to the piece's length less its end deduction at both ends.</summary>
public sealed class ReinforcementRule : IBomRule
{
    /// <inheritdoc />
    public void Apply(BomContext context, BomBuilder builder)
    {
        // The list is copied first because AddReinforcement adds to the builder while the pieces
        // are being walked. Only main profile pieces are reinforced, never beads.
        foreach (var piece in builder.ProfilePieces.Where(p => p.Group == BomGroup.Profiles).ToList())
        {
            // A pin whose code is not in the catalog gives no reinforcement at all, and the
            // profile's own one is not used instead.
            Reinforcement? reinforcement =
                ReinforcementPins.TryGet(context.Construction, piece.Profile.Code, out var code)
                    ? context.Catalog.FindReinforcement(code)
                    : piece.Profile.Reinforcement;
            if (reinforcement is not null)
            {
                builder.AddReinforcement(
                    piece.Element,
                    piece.ElementNo,
                    piece.Sides,
                    reinforcement,
                    piece.LengthMm - 2m * reinforcement.EndDeductionMm,
                    piece.Quantity);
            }
        }
    }
}
