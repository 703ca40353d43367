using System.Globalization;
using RalraRa.Core.Catalog;
using RalraRa.Reports.Bom;

namespace RalraRa.Reports.Pdf;

/// <summary>What every PDF document shares: the language, the company in the header, the demo mark,
/// and the order number and date in the footer.</summary>
/// <param name="licensee">The company the licence is issued to; none (a trial) marks the documents as demo.</param>
public sealed class PdfDocumentContext(CultureInfo culture, CompanySettings? company, string? licensee, string? orderNumber, DateOnly date)
{
    public CultureInfo Culture { get; } = culture ?? throw new ArgumentNullException(nameof(culture));

    public CompanySettings? Company { get; } = company;

    /// <summary>Without a licensee the documents carry the demo watermark.</summary>
    public bool Demo { get; } = licensee is null;

    public string? OrderNumber { get; } = orderNumber;

    public DateOnly Date { get; } = date;

    public BomText Text { get; } = new(culture);

    /// <summary>Short date in the document language.</summary>
    public string FormatDate(DateOnly value) => value.ToString("d", Culture);
}
