/*
 * Checks one glazing-thickness row against its system, the hardware catalog and the other rows,
 * and finds the whole-millimetre thicknesses a set of rows leaves uncovered. Validate does not
 * stop at the first problem: it gathers every error, each keyed by a field name and a message key
 * with optional arguments, and returns them together. Gaps looks only at the rows it is given.
 */
using RalraRa.Core.Common;

namespace RalraRa.Core.Catalog.Validation;

/// <summary>
/// Validation for <see cref="GlazingRule"/> rows of a system.
/// </summary>
public static class GlazingRuleValidator
{
    /// <summary>
    /// Inclusive upper bound for both ends of a range, while zero and negatives are rejected, so
    /// the valid span is (0, 200].
    /// </summary>
    public const decimal MaxThicknessMm = 200m;

    public static IReadOnlyList<ValidationError> Validate(
        GlazingRule rule,
        ProfileSystem system,
        IEnumerable<Hardware> hardware,
        IEnumerable<GlazingRule> otherRows)
    {
        ArgumentNullException.ThrowIfNull(rule);
        ArgumentNullException.ThrowIfNull(system);
        ArgumentNullException.ThrowIfNull(hardware);
        ArgumentNullException.ThrowIfNull(otherRows);

        var errors = new List<ValidationError>();

        if (rule.FromMm <= 0m || rule.FromMm > MaxThicknessMm)
        {
            errors.Add(new ValidationError(nameof(GlazingRule.FromMm), "Validation_Range", 0m, MaxThicknessMm));
        }

        if (rule.ToMm <= 0m || rule.ToMm > MaxThicknessMm)
        {
            errors.Add(new ValidationError(nameof(GlazingRule.ToMm), "Validation_Range", 0m, MaxThicknessMm));
        }
        else if (rule.ToMm < rule.FromMm)
        {
            // Reached only when ToMm is in range, so a bad ToMm yields a single error.
            errors.Add(new ValidationError(nameof(GlazingRule.ToMm), "Validation_Glazing_ToBelowFrom"));
        }

        if (rule.BeadProfileId is null && rule.InnerGasketId is null && rule.OuterGasketId is null)
        {
            errors.Add(new ValidationError(nameof(GlazingRule.BeadProfileId), "Validation_Glazing_Empty"));
        }

        if (rule.BeadProfileId is { } beadId)
        {
            var bead = system.Profiles.FirstOrDefault(p => p.Id == beadId);
            // On a curtain-wall system any bead id is an error, even one naming a real bead;
            // elsewhere it must name a Bead-role profile of this system.
            if (system.Kind == SystemKind.CurtainWall)
            {
                errors.Add(new ValidationError(nameof(GlazingRule.BeadProfileId), "Validation_Glazing_NoBeadOnCurtainWall"));
            }
            else if (bead is null || bead.Role != ProfileRole.Bead)
            {
                errors.Add(new ValidationError(nameof(GlazingRule.BeadProfileId), "Validation_Glazing_BeadInvalid"));
            }
        }

        var all = hardware.ToList();
        // The gasket must be metre-priced Gasket hardware; a null ProfileSystemId is generic and
        // passes the system check.
        void CheckGasket(int? id, string field)
        {
            if (id is null)
            {
                return;
            }

            var gasket = all.FirstOrDefault(h => h.Id == id);
            if (gasket is null || gasket.Kind != HardwareKind.Gasket || gasket.Unit != HardwareUnit.Metre)
            {
                errors.Add(new ValidationError(field, "Validation_Glazing_GasketInvalid"));
                return;
            }

            if (gasket.ProfileSystemId is { } systemId && systemId != system.Id)
            {
                errors.Add(new ValidationError(field, "Validation_Glazing_GasketOtherSystem"));
            }
        }

        CheckGasket(rule.InnerGasketId, nameof(GlazingRule.InnerGasketId));
        CheckGasket(rule.OuterGasketId, nameof(GlazingRule.OuterGasketId));

        // Closed intervals, tested only when the range is ordered: 20–30 and 30–40 collide at 30.
        // Only the first overlapping row is reported, and rule itself, if present in otherRows,
        // matches itself.
        if (rule.ToMm >= rule.FromMm)
        {
            var overlapping = otherRows.FirstOrDefault(o =>
                o.ProfileSystemId == rule.ProfileSystemId && o.FromMm <= rule.ToMm && rule.FromMm <= o.ToMm);
            if (overlapping is not null)
            {
                errors.Add(new ValidationError(nameof(GlazingRule.FromMm), "Validation_Glazing_Overlap",
                    overlapping.FromMm, overlapping.ToMm));
            }
        }

        return errors;
    }

    /// <summary>
    /// The whole-millimetre thicknesses between the lowest and the highest
    /// range that no row covers.
    /// </summary>
    public static IReadOnlyList<decimal> Gaps(IEnumerable<GlazingRule> rows)
    {
        ArgumentNullException.ThrowIfNull(rows);

        var list = rows.ToList();
        if (list.Count == 0)
        {
            return [];
        }

        var gaps = new List<decimal>();
        // Rows 4–20 and 24–40 give gaps 21, 22, 23; a hole between whole values, such as 20.5 to
        // 21, is not seen.
        var from = Math.Ceiling(list.Min(r => r.FromMm));
        var to = Math.Floor(list.Max(r => r.ToMm));
        for (var t = from; t <= to; t++)
        {
            if (!list.Any(r => r.FromMm <= t && t <= r.ToMm))
            {
                gaps.Add(t);
            }
        }

        return gaps;
    }
}
