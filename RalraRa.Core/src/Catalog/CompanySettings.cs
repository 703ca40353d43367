using RalraRa.Core.Pricing;

namespace RalraRa.Core.Catalog;

/// <summary>
/// One row: the company this installation works for, with the details quotes and invoices print.
/// </summary>
public class CompanySettings
{
    /// <summary>The singleton's only id.</summary>
    public const int SingletonId = 1;
    /// <summary>
    /// Always starts at the singleton id, so a new object maps to the one stored row.
    /// </summary>
    public int Id { get; set; } = SingletonId;
    /// <summary>The company's name, printed.</summary>
    public string Name { get; set; } = string.Empty;
    public string? TaxId { get; set; }
    public string? Address { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? Website { get; set; }
    public string? BankName { get; set; }
    public string? Iban { get; set; }
    /// <summary>
    /// At most MaxLogoBytes; the content type goes with it for output.
    /// </summary>
    public byte[]? Logo { get; set; }
    public string? LogoContentType { get; set; }
    public bool VatEnabled { get; set; }
    public VatMode VatMode { get; set; }
    /// <summary>System default VAT rate, per cent.</summary>
    public const decimal DefaultVatRatePercent = 18m;
    /// <summary>
    /// Per cent, so 18 means 18% and not 0.18.
    /// </summary>
    public decimal VatRatePercent { get; set; } = DefaultVatRatePercent;
    /// <summary>Default advance, per cent.</summary>
    public const decimal DefaultAdvance = 50m;
    /// <summary>
    /// Per cent of the quote total asked up front; 50 on 1,000 is 500.
    /// </summary>
    public decimal DefaultAdvancePercent { get; set; } = DefaultAdvance;
    public Currency DefaultQuoteCurrency { get; set; }
    /// <summary>
    /// Both labour rates start at zero, so labour adds nothing until set.
    /// </summary>
    public decimal LabourPricePerM2 { get; set; }
    public decimal LabourPricePerItem { get; set; }
    /// <summary>The company's own labour tariff, combined.</summary>
    public LabourRates LabourRates => new(LabourPricePerM2, LabourPricePerItem);
    public decimal DefaultMarkupPercent { get; set; }
    public string? QuoteTermsKa { get; set; }
    public string? QuoteTermsEn { get; set; }
    public string? QuoteTermsRu { get; set; }
    /// <summary>
    /// These timestamps record when each one-off data step ran; null means it has not run yet.
    /// </summary>
    public DateTime? ProfilesPinnedAtUtc { get; set; }
    public DateTime? DefaultProfilesSetAtUtc { get; set; }
    public DateTime? AbsentBeadsRecordedAtUtc { get; set; }
    public DateTime? DefaultHardwareSetAtUtc { get; set; }
    public DateTime? HardwarePinnedAtUtc { get; set; }
    public DateTime? OrderSnapshotsTakenAtUtc { get; set; }
    public DateTime? ReinforcementsPinnedAtUtc { get; set; }
    /// <param name="language">An export language code; anything unrecognised falls
    /// back to Georgian.</param>
    public string? QuoteTerms(string language) => language switch
    {
        "en" => QuoteTermsEn,
        "ru" => QuoteTermsRu,
        _ => QuoteTermsKa
    };
    /// <summary>Sets the text for one export language; anything unrecognised sets the Georgian text,
    /// matching what <see cref="QuoteTerms"/> reads back.</summary>
    public void SetQuoteTerms(string language, string? terms)
    {
        // Uses the same codes and fallback as QuoteTerms so a value written is read back the same.
        switch (language)
        {
            case "en": QuoteTermsEn = terms; return;
            case "ru": QuoteTermsRu = terms; return;
            default: QuoteTermsKa = terms; return;
        }
    }
    /// <summary>The VAT inputs, combined.</summary>
    public VatTerms VatTerms => new(VatEnabled, VatRatePercent, VatMode);
    /// <summary>Hard cap on the logo size, 1 MB.</summary>
    public const int MaxLogoBytes = 1024 * 1024;
}
