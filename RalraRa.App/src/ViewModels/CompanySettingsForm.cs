/*
 * Edits the company settings and the USD and EUR exchange rates as text fields, copied in the
 * constructor from a CompanySettings row and a rate list, with numbers formatted by DecimalParser.
 * Validate checks lengths, ranges and the rates. ApplyTo and Rates parse the texts back: an
 * unparsable number becomes 0 in the row, and a rate that does not parse is left out. The logo is
 * picked through the dialog service and checked for size and for a PNG or JPEG header. It is then
 * kept as bytes with its content type until ApplyTo writes both.
 */
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Core.Pricing;

namespace RalraRa.App.ViewModels;

/// <summary>
/// The company details, VAT, pricing defaults, quote terms and exchange rates edited on the
/// settings page. The page saves it through the handler it sets (SetSaveHandler), then calls
/// ApplyTo, Rates and MarkSaved.
/// </summary>
public sealed partial class CompanySettingsForm : EditorViewModel
{
    /// <summary>Currencies whose rate to the lari is kept; the lari itself is always 1.</summary>
    private static readonly Currency[] RatedCurrencies = [Currency.USD, Currency.EUR];

    private readonly IDialogService _dialogs;
    /// <summary>
    /// Null until a rate row exists; MarkSaved replaces it only when given a time.
    /// </summary>
    private DateTime? _ratesUpdatedAtUtc;

    public CompanySettingsForm(Loc loc, IDialogService dialogs, CompanySettings entity, IReadOnlyList<CurrencyRate> rates)
        : base(loc, false)
    {
        _dialogs = dialogs;
        VatModes = loc.EnumOptions<VatMode>();
        Currencies = loc.EnumOptions<Currency>();

        Name = entity.Name;
        TaxId = entity.TaxId ?? string.Empty;
        Address = entity.Address ?? string.Empty;
        Phone = entity.Phone ?? string.Empty;
        Email = entity.Email ?? string.Empty;
        Website = entity.Website ?? string.Empty;
        BankName = entity.BankName ?? string.Empty;
        Iban = entity.Iban ?? string.Empty;
        Logo = entity.Logo;
        LogoContentType = entity.LogoContentType;
        VatEnabled = entity.VatEnabled;
        // A stored mode missing from the options falls back to the first option, as the quote
        // currency does below.
        SelectedVatMode = VatModes.FirstOrDefault(o => o.Value == entity.VatMode) ?? VatModes[0];
        VatRatePercent = DecimalParser.Format(entity.VatRatePercent);
        DefaultAdvancePercent = DecimalParser.Format(entity.DefaultAdvancePercent);
        DefaultMarkupPercent = DecimalParser.Format(entity.DefaultMarkupPercent);
        SelectedQuoteCurrency = Currencies.FirstOrDefault(o => o.Value == entity.DefaultQuoteCurrency) ?? Currencies[0];
        LabourPricePerM2 = DecimalParser.Format(entity.LabourPricePerM2);
        LabourPricePerItem = DecimalParser.Format(entity.LabourPricePerItem);
        QuoteTermsKa = entity.QuoteTermsKa ?? string.Empty;
        QuoteTermsEn = entity.QuoteTermsEn ?? string.Empty;
        QuoteTermsRu = entity.QuoteTermsRu ?? string.Empty;

        // A currency without a stored rate shows an empty field.
        var usd = rates.FirstOrDefault(r => r.Currency == Currency.USD);
        var eur = rates.FirstOrDefault(r => r.Currency == Currency.EUR);
        RateUsd = usd is null ? string.Empty : DecimalParser.Format(usd.RateToGel);
        RateEur = eur is null ? string.Empty : DecimalParser.Format(eur.RateToGel);
        // Latest change time over every row in the list, not only USD and EUR; the Count check
        // yields null for an empty list instead of calling Max on it.
        _ratesUpdatedAtUtc = rates.Count == 0 ? null : rates.Max(r => r.UpdatedAtUtc);
        EndInitialization();
    }

    public IReadOnlyList<Option<VatMode>> VatModes { get; }
    public IReadOnlyList<Option<Currency>> Currencies { get; }

    [ObservableProperty] public partial string Name { get; set; }
    [ObservableProperty] public partial string TaxId { get; set; }
    [ObservableProperty] public partial string Address { get; set; }
    [ObservableProperty] public partial string Phone { get; set; }
    [ObservableProperty] public partial string Email { get; set; }
    [ObservableProperty] public partial string Website { get; set; }
    [ObservableProperty] public partial string BankName { get; set; }
    [ObservableProperty] public partial string Iban { get; set; }

    /// <summary>
    /// Changing Logo also raises a change for HasLogo; the setter is private, so only the
    /// constructor and the two logo commands set it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasLogo))]
    public partial byte[]? Logo { get; private set; }

    /// <summary>
    /// Not observable, so setting it alone raises no change notification.
    /// </summary>
    public string? LogoContentType { get; private set; }
    /// <summary>
    /// False for null and for an empty array.
    /// </summary>
    public bool HasLogo => Logo is { Length: > 0 };

    [ObservableProperty] public partial bool VatEnabled { get; set; }
    [ObservableProperty] public partial Option<VatMode> SelectedVatMode { get; set; }
    [ObservableProperty] public partial string VatRatePercent { get; set; }
    [ObservableProperty] public partial string DefaultAdvancePercent { get; set; }
    [ObservableProperty] public partial string DefaultMarkupPercent { get; set; }
    [ObservableProperty] public partial Option<Currency> SelectedQuoteCurrency { get; set; }
    [ObservableProperty] public partial string LabourPricePerM2 { get; set; }
    [ObservableProperty] public partial string LabourPricePerItem { get; set; }
    [ObservableProperty] public partial string QuoteTermsKa { get; set; }
    [ObservableProperty] public partial string QuoteTermsEn { get; set; }
    [ObservableProperty] public partial string QuoteTermsRu { get; set; }
    [ObservableProperty] public partial string RateUsd { get; set; }
    [ObservableProperty] public partial string RateEur { get; set; }

    /// <summary>When the rates were last changed, or empty before the first save.</summary>
    public string RatesUpdatedText => _ratesUpdatedAtUtc is { } at
        ? Loc.Format("Settings_RatesUpdated", at.ToLocalTime().ToString(DateTimeFormats.Date, Loc.Culture))
        : string.Empty;

    /// <summary>
    /// Both titles use one key, so the title does not depend on whether the editor is adding or
    /// editing.
    /// </summary>
    protected override string AddTitleKey => "Settings_CompanySection";
    protected override string EditTitleKey => "Settings_CompanySection";

    /// <summary>Writes the validated fields onto the stored row; blank optional texts become null.</summary>
    public void ApplyTo(CompanySettings entity)
    {
        // Name is required, so it is only trimmed, while the optional texts go through
        // NullIfBlank.
        entity.Name = Name.Trim();
        entity.TaxId = NullIfBlank(TaxId);
        entity.Address = NullIfBlank(Address);
        entity.Phone = NullIfBlank(Phone);
        entity.Email = NullIfBlank(Email);
        entity.Website = NullIfBlank(Website);
        entity.BankName = NullIfBlank(BankName);
        entity.Iban = NullIfBlank(Iban);
        entity.Logo = Logo;
        entity.LogoContentType = Logo is null ? null : LogoContentType;
        entity.VatEnabled = VatEnabled;
        entity.VatMode = SelectedVatMode.Value;
        // Number turns text that does not parse into 0 instead of failing.
        entity.VatRatePercent = Number(VatRatePercent);
        entity.DefaultAdvancePercent = Number(DefaultAdvancePercent);
        entity.DefaultMarkupPercent = Number(DefaultMarkupPercent);
        entity.DefaultQuoteCurrency = SelectedQuoteCurrency.Value;
        entity.LabourPricePerM2 = Number(LabourPricePerM2);
        entity.LabourPricePerItem = Number(LabourPricePerItem);
        entity.QuoteTermsKa = NullIfBlank(QuoteTermsKa);
        entity.QuoteTermsEn = NullIfBlank(QuoteTermsEn);
        entity.QuoteTermsRu = NullIfBlank(QuoteTermsRu);
    }

    /// <summary>The rates typed in, lari per unit; a currency left blank is not saved.</summary>
    public IEnumerable<(Currency Currency, decimal Rate)> Rates()
    {
        // Order follows RatedCurrencies, USD then EUR; every currency other than USD reads
        // RateEur, so a new entry there also needs its own field here.
        foreach (var currency in RatedCurrencies)
        {
            var text = currency == Currency.USD ? RateUsd : RateEur;
            // Text that fails to parse yields nothing, so with RateEur blank only the USD pair
            // comes back; the sequence is lazy, so the fields are read when it is enumerated.
            if (DecimalParser.TryParse(text, out var rate))
                yield return (currency, rate);
        }
    }

    /// <summary>Records the save time of the rates, when they were written, and tells the user the settings were saved.</summary>
    public void MarkSaved(DateTime? ratesSavedAtUtc)
    {
        // A null time keeps the previous one, so a save that wrote no rates leaves the shown time
        // unchanged.
        _ratesUpdatedAtUtc = ratesSavedAtUtc ?? _ratesUpdatedAtUtc;
        // RatesUpdatedText is computed from the field, so its change is raised here by hand.
        OnPropertyChanged(nameof(RatesUpdatedText));
        _dialogs.ShowInfo(Loc["Settings_Saved"]);
    }

    [RelayCommand]
    private void ChooseLogo()
    {
        var path = _dialogs.PickOpenFile(Loc["Settings_LogoFileFilter"]);
        // Null means the dialog closed without a file.
        if (path is null)
            return;
        try
        {
            // The size is checked before reading, so a large file never comes into memory.
            if (new FileInfo(path).Length > CompanySettings.MaxLogoBytes)
            {
                _dialogs.ShowError(Loc["Settings_LogoTooLarge"]);
                return;
            }

            var bytes = File.ReadAllBytes(path);
            // The type comes from the file's content, not from its extension.
            var type = LogoType(bytes);
            if (type is null)
            {
                _dialogs.ShowError(Loc["Settings_LogoInvalid"]);
                return;
            }

            // The type is set before the bytes, so anything reacting to the Logo change already
            // sees the matching type.
            LogoContentType = type;
            Logo = bytes;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only IOException and UnauthorizedAccessException are caught here; the error text
            // receives the exception's message.
            _dialogs.ShowError(Loc.Format("Error_FileWrite", ex.Message));
        }
    }

    [RelayCommand]
    private void RemoveLogo()
    {
        // Both are cleared together, so ApplyTo then writes null for each.
        Logo = null;
        LogoContentType = null;
    }

    protected override void Validate(ErrorCollector errors)
    {
        errors.Required(nameof(Name), Name, 200);
        errors.MaxLength(nameof(TaxId), TaxId, 100);
        errors.MaxLength(nameof(Address), Address, 300);
        errors.MaxLength(nameof(Phone), Phone, 100);
        var email = errors.MaxLength(nameof(Email), Email, 200);
        // The '@' test runs only on a non-null result from MaxLength, so "a@b" passes and text
        // with no '@' gets Validation_InvalidEmail.
        if (email is not null && !email.Contains('@'))
            errors.Add(nameof(Email), "Validation_InvalidEmail");
        errors.MaxLength(nameof(Website), Website, 200);
        errors.MaxLength(nameof(BankName), BankName, 200);
        errors.MaxLength(nameof(Iban), Iban, 64);
        // Percentages run from 0 to 100, markup up to 1000, and labour prices up to 1,000,000.
        errors.Number(nameof(VatRatePercent), VatRatePercent, 0m, 100m);
        errors.Number(nameof(DefaultAdvancePercent), DefaultAdvancePercent, 0m, 100m);
        errors.Number(nameof(DefaultMarkupPercent), DefaultMarkupPercent, 0m, 1000m);
        errors.Number(nameof(LabourPricePerM2), LabourPricePerM2, 0m, 1_000_000m);
        errors.Number(nameof(LabourPricePerItem), LabourPricePerItem, 0m, 1_000_000m);
        errors.MaxLength(nameof(QuoteTermsKa), QuoteTermsKa, 4000);
        errors.MaxLength(nameof(QuoteTermsEn), QuoteTermsEn, 4000);
        errors.MaxLength(nameof(QuoteTermsRu), QuoteTermsRu, 4000);
        // A rate may be left blank, but one typed in must be above zero.
        errors.Number(nameof(RateUsd), RateUsd, 0m, 1_000_000m, minExclusive: true, required: false);
        // minExclusive refuses "0", and required: false lets the field stay blank, which Rates
        // then skips.
        errors.Number(nameof(RateEur), RateEur, 0m, 1_000_000m, minExclusive: true, required: false);
    }

    /// <summary>
    /// Whitespace-only text becomes null and other text is trimmed, so "  abc " is stored as "abc".
    /// </summary>
    private static string? NullIfBlank(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    /// <summary>
    /// Falls back to 0 for text DecimalParser cannot read.
    /// </summary>
    private static decimal Number(string text) => DecimalParser.TryParse(text, out var value) ? value : 0m;

    /// <summary>The image type read from the file's first bytes (PNG or JPEG), or null.</summary>
    private static string? LogoType(byte[] bytes) => bytes switch
    {
        [0x89, 0x50, 0x4E, 0x47, ..] => "image/png",
        [0xFF, 0xD8, 0xFF, ..] => "image/jpeg",
        _ => null,
    };
}
