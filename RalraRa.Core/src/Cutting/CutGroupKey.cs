/*
 * Identifies a cut cost group by kind, system, code and colour, comparing the text parts
 * case-insensitively after trimming so that differently written codes fall into one group. Create
 * drops the system and colour for reinforcement. Equals, GetHashCode and Compare all use the same
 * normalization, so keys that Equals treats as equal also hash alike and sort together.
 */
using RalraRa.Core.Defaults;

namespace RalraRa.Core.Cutting;

/// <summary>The identity of a cut cost group: material kind, system, catalog code and colour.</summary>
public sealed record CutGroupKey(CutMaterialKind Kind, string? SystemCode, string Code,
    string? ColorCode)
{
    /// <summary>Creates a key with the same normalization regardless of call site.</summary>
    public static CutGroupKey Create(CutMaterialKind kind, string? systemCode, string code,
        string? colorCode)
        => kind == CutMaterialKind.Reinforcement
            ? new(kind, null, code.Trim(), null)
            : new(kind, Clean(systemCode), code.Trim(), Clean(colorCode));

    /// <inheritdoc />
    public bool Equals(CutGroupKey? other)
        => other is not null && Kind == other.Kind &&
           Same(SystemCode, other.SystemCode) && Same(Code, other.Code) &&
           Same(ColorCode, other.ColorCode);

    /// <inheritdoc />
    public override int GetHashCode()
        => HashCode.Combine(Kind, Normal(SystemCode), Normal(Code), Normal(ColorCode));

    /// <summary>An ordered comparison for deterministic bins and output.</summary>
    public static int Compare(CutGroupKey a, CutGroupKey b)
    {
        // Kind decides first, then system, code and colour; each later step runs only when all
        // earlier ones tie.
        var result = a.Kind.CompareTo(b.Kind);
        if (result == 0)
            result = string.Compare(Normal(a.SystemCode), Normal(b.SystemCode), StringComparison.Ordinal);
        if (result == 0)
            result = string.Compare(Normal(a.Code), Normal(b.Code), StringComparison.Ordinal);
        return result == 0
            ? string.Compare(Normal(a.ColorCode), Normal(b.ColorCode), StringComparison.Ordinal)
            : result;
    }

    private static string? Clean(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Null, empty and whitespace all become the empty string, so a null colour equals a blank one;
    /// " pvc " and "PVC" both give "PVC".
    /// </summary>
    private static string Normal(string? value) => value?.Trim().ToUpperInvariant() ?? string.Empty;

    private static bool Same(string? a, string? b) => Normal(a) == Normal(b);
}
