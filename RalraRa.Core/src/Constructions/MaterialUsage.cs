using RalraRa.Core.Common;

namespace RalraRa.Core.Constructions;

/// <summary>
/// <para>Which materials a construction actually draws from (frames → color; fields →
/// hardware, gaskets, glass) — the single question behind the missing-material check, the
/// DB-integrity counts and the rename cascade, so those three consumers (and the shared
/// service on top of them) can never drift apart.</para>
/// <para>Codes are compared through <see cref="ConstructionCatalog.SameCode"/>.</para>
/// </summary>
public static class MaterialUsage
{
    /// <summary>
    /// Only these four keys count as missing-material errors; any other analysis error is left out
    /// of the result.
    /// </summary>
    private static readonly string[] MissingKeys =
    {
        "Validation_Construction_ColorNotFound", "Validation_Construction_HardwareNotFound",
        "Validation_Construction_ReinforcementNotFound", "Validation_Construction_GlassNotFound"
    };

    /// <summary>
    /// The analysis's missing-material errors, deduplicated by key and args — one validation
    /// pass reports each missing code once per consuming field, while the save interlock
    /// refuses the whole construction at once.
    /// </summary>
    public static IReadOnlyList<ValidationError> Missing(ConstructionAnalysis analysis)
    {
        ArgumentNullException.ThrowIfNull(analysis);
        // The dedup key joins the args with "|", so two errors with the same key and the same args
        // collapse into one, whichever field raised them.
        return analysis.Errors.Where(e => MissingKeys.Contains(e.MessageKey))
            .DistinctBy(e => (e.MessageKey, string.Join("|", e.Args)))
            .ToList();
    }

    /// <summary>A leaf field carries an opening (the glazing/gaskets/glass belong to leaves only).</summary>
    internal static bool IsGlazed(FieldNode field) => field.Inner is null;

    /// <summary>
    /// Every gasket code the construction's openings reference (either side of any leaf) — the
    /// one expression behind a construction's hardware requirements, so the analyzer's picks
    /// and the editor's reference counts can't drift apart.
    /// </summary>
    public static IEnumerable<string> GasketCodes(Construction construction)
    {
        ArgumentNullException.ThrowIfNull(construction);
        // Only leaf fields count, so gasket codes left on a field with an Inner node are ignored;
        // a null side is dropped by OfType.
        return construction.Fields.Where(IsGlazed)
            .SelectMany(f => new[] { f.InnerGasketCode, f.OuterGasketCode })
            .OfType<string>();
    }

    /// <summary>Whether the construction references the given catalog code anywhere in its material slots.</summary>
    public static bool Uses(Construction construction, MaterialKind kind, string code)
    {
        ArgumentNullException.ThrowIfNull(construction);
        // Hardware usage spans both the hardware role map and the leaf gaskets, so a gasket code
        // also counts as hardware. A null role map counts as not used.
        return kind switch
        {
            MaterialKind.Color => ConstructionCatalog.SameCode(construction.ColorCode, code),
            MaterialKind.Hardware => construction.HardwareCodes?.Values.Any(c => ConstructionCatalog.SameCode(c, code)) == true
                || GasketCodes(construction).Any(c => ConstructionCatalog.SameCode(c, code)),
            MaterialKind.Reinforcement => construction.ReinforcementCodes?.Values.Any(c => ConstructionCatalog.SameCode(c, code)) == true,
            MaterialKind.Glass => construction.Fields.Any(f => IsGlazed(f) && ConstructionCatalog.SameCode(f.GlassCode, code)),
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null)
        };
    }

    /// <summary>
    /// Re-keys every reference to one catalog code onto another — the in-memory mirror of
    /// the SQL cascade behind the material editor. Changes nothing (and returns false) when
    /// the construction doesn't reference it.
    /// </summary>
    public static bool Rename(Construction construction, MaterialKind kind, string oldCode, string newCode)
    {
        // Usage is checked with the same matching as the rewrite below, so a false result means
        // nothing was touched.
        if (!Uses(construction, kind, oldCode)) return false;
        switch (kind)
        {
            case MaterialKind.Color:
                construction.ColorCode = newCode;
                break;
            case MaterialKind.Hardware:
                // Snapshot the matching roles first — assigning a value mutates the collection.
                var hardware = construction.HardwareCodes?.Where(h => ConstructionCatalog.SameCode(h.Value, oldCode))
                    .Select(h => h.Key).ToList() ?? new();
                // HardwareCodes is not null here when roles were found; if the code was only a
                // gasket, the role list is empty and this loop does nothing.
                foreach (var kindKey in hardware) construction.HardwareCodes![kindKey] = newCode;
                foreach (var field in construction.Fields)
                {
                    // Gaskets are rewritten on every field, not only leaves, whereas Uses looks
                    // only at leaves.
                    field.InnerGasketCode = ConstructionCatalog.SameCode(field.InnerGasketCode, oldCode) ? newCode : field.InnerGasketCode;
                    field.OuterGasketCode = ConstructionCatalog.SameCode(field.OuterGasketCode, oldCode) ? newCode : field.OuterGasketCode;
                }
                break;
            case MaterialKind.Reinforcement:
                // Snapshot the matching roles with ToList before assigning; writing to the
                // dictionary while enumerating it would throw.
                foreach (var profileCode in construction.ReinforcementCodes!.Where(r => ConstructionCatalog.SameCode(r.Value, oldCode)).Select(r => r.Key).ToList())
                    construction.ReinforcementCodes![profileCode] = newCode;
                break;
            case MaterialKind.Glass:
                // Glass is rewritten on every field whose code matches, whether or not the field
                // is a leaf.
                foreach (var f in construction.Fields.Where(f => ConstructionCatalog.SameCode(f.GlassCode, oldCode))) f.GlassCode = newCode;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(kind), kind, null);
        }
        return true;
    }
}
