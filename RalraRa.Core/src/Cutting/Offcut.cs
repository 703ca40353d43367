using RalraRa.Core.Common;

namespace RalraRa.Core.Cutting;

/// <summary>
/// A valuable remainder in <c>state/offcuts.json</c>.
/// </summary>
public class Offcut
{
    /// <summary><c>SourceOrderNumber</c> is capped at this so a combined label cannot flood the file; the full text lives in the run's Orders.</summary>
    public const int SourceMaxLength = 100;

    public int Id { get; set; }
    public CutMaterialKind Kind { get; set; }
    public string SystemCode { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string? ColorCode { get; set; }
    public decimal LengthMm { get; set; }
    public string? SourceOrderNumber { get; set; }
    public string? Note { get; set; }
    public DateTime CreatedAtUtc { get; set; }

    /// <summary>
    /// Derived on each read from the four stored fields, so an offcut matches a cut group only when
    /// kind, system, code and colour all agree under CutGroupKey's rules.
    /// </summary>
    public CutGroupKey Key => CutGroupKey.Create(Kind, SystemCode, Code, ColorCode);

    public StockOffcut ToStock() => new(Id, Key, LengthMm, SourceOrderNumber);

    /// <summary>The separate offcut rule: the length is above zero and at most the stock maximum.</summary>
    public IReadOnlyList<ValidationError> Validate()
    {
        var errors = new List<ValidationError>();
        // Code is trimmed only for the length check; a 50-character limit applies to the trimmed
        // text.
        if (string.IsNullOrWhiteSpace(Code)) errors.Add(new("Code", "Validation_Required"));
        else if (Code.Trim().Length > 50) errors.Add(new("Code", "Validation_TooLong", 50));

        // Reinforcement offcuts may have no system code; every other kind needs one.
        if (Kind != CutMaterialKind.Reinforcement && string.IsNullOrWhiteSpace(SystemCode))
            errors.Add(new("SystemCode", "Validation_Required"));

        // Lower bound is exclusive and upper inclusive: 12000 passes, 0 fails. There is no 1000 mm
        // minimum here, unlike stock bar lengths, so short remainders remain valid.
        if (LengthMm <= 0m || LengthMm > StockLengths.MaxLengthMm)
            errors.Add(new("LengthMm", "Validation_RangeExclusive", 0, StockLengths.MaxLengthMm));

        return errors;
    }

    /// <summary>A saved remainder from a run: the group's identity plus the length that fell to waste, with the source order clipped.</summary>
    public static Offcut FromRemainder(CutGroupKey key, decimal lengthMm, string source, DateTime nowUtc) =>
        new()
        {
            Kind = key.Kind,
            SystemCode = key.SystemCode,
            Code = key.Code,
            ColorCode = key.ColorCode,
            LengthMm = lengthMm,
            SourceOrderNumber = source is { Length: > SourceMaxLength } ? source[..SourceMaxLength] : source,
            CreatedAtUtc = nowUtc
        };
}
