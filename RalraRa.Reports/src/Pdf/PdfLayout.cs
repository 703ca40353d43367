/*
 * Builds the shared frame of the PDF documents with QuestPDF. Generate and Create wrap a caller's
 * compose callback into a document with metadata, after PdfSetup has registered the fonts and
 * license. Inside that callback, Page adds an A4 page whose header, footer and demo watermark all
 * come from one PdfDocumentContext, and the caller fills only the content area. The header shows
 * the logo, the company name and up to three detail lines from CompanyLines, which relies on
 * Labelled and Join to drop blank values. HeaderCell and Cell only style table cells that callers
 * build themselves.
 */
using RalraRa.Core.Catalog;
using RalraRa.Reports.Bom;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Color = QuestPDF.Infrastructure.Color;

namespace RalraRa.Reports.Pdf;

/// <summary>Общий каркас PDF-документов: страница А4 с полями, шапка с логотипом и реквизитами организации,
/// подвал с датой и нумерацией страниц, водяной знак на демонстрационных документах.</summary>
public static class PdfLayout
{
    /// <summary>Основной размер шрифта внутри страниц.</summary>
    public const float BaseFontSize = 9f;

    /// <summary>Размер мелких полей: примечания, адреса, подписи.</summary>
    public const float SmallFontSize = 7.5f;

    /// <summary>Заголовок документа в шапке страницы.</summary>
    public const float TitleFontSize = 15f;

    /// <summary>Цвет акцента: линии шапки, заголовки разделов и таблиц.</summary>
    public static readonly Color Accent = Color.FromHex("#204070");

    /// <summary>Второстепенный текст: реквизиты, подписи, нумерация.</summary>
    public static readonly Color Muted = Color.FromHex("#666666");

    /// <summary>Линии таблиц и разделительные линии страницы.</summary>
    public static readonly Color Rule = Color.FromHex("#BBBBBB");

    /// <summary>Фон заголовка таблицы и плашек над эскизами позиций.</summary>
    public static readonly Color HeaderFill = Color.FromHex("#E8EEF6");

    /// <summary>Надпись водяного знака: тусклая, не мешает читать документ.</summary>
    public static readonly Color WatermarkColor = Color.FromARGB(64, 192, 48, 48);

    /// <summary>Фон строки с ошибкой.</summary>
    public static readonly Color ErrorFill = Color.FromHex("#FEE2E2");

    /// <summary>Текст ошибки.</summary>
    public static readonly Color Error = Color.FromHex("#B91C1C");

    /// <summary>Фон строки с предупреждением.</summary>
    public static readonly Color WarningFill = Color.FromHex("#FEF3C7");

    /// <summary>Текст предупреждения.</summary>
    public static readonly Color Warning = Color.FromHex("#B45309");

    /// <summary>Цвет опасного состояния.</summary>
    public static readonly Color Danger = Color.FromHex("#B91C1C");

    /// <summary>Пометка демонстрационного документа в коде и тексте.</summary>
    public const string DemoKeyword = "DEMO";

    /// <summary>Создаёт PDF-документ с метаданными и отдаёт его байтами.</summary>
    public static byte[] Generate(PdfDocumentContext context, string title, Action<IDocumentContainer> compose)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(compose);
        // Builds the whole document in memory through Create and returns the finished bytes, so
        // the two entry points always carry the same metadata.
        return Create(context, title, compose).GeneratePdf();
    }

    /// <summary>Создаёт PDF-документ с метаданными, не формируя его байты.</summary>
    public static IDocument Create(PdfDocumentContext context, string title, Action<IDocumentContainer> compose)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(compose);

        // Must run before Document.Create so the embedded fonts and the license are in place
        // before any text is laid out; repeated calls return at once after the first.
        PdfSetup.EnsureInitialized();
        DocumentMetadata metadata = new()
        {
            Title = title,
            Author = context.Company?.Name ?? string.Empty,
            Creator = "Garravio",
            Producer = "Garravio",
            Keywords = context.Demo ? DemoKeyword : string.Empty,
            Language = context.Culture.Name
        };
        return Document.Create(compose).WithMetadata(metadata);
    }

    /// <summary>Добавляет страницу с шапкой, подвалом и прокладкой водяного знака для демонстрационных данных.</summary>
    /// <param name="title">Название документа в шапке.</param>
    public static void Page(IDocumentContainer document, PdfDocumentContext context, string title,
        bool landscape, Action<IContainer> content)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(content);
        document.Page(page =>
        {
            page.Size(landscape ? PageSizes.A4.Landscape() : PageSizes.A4.Portrait());
            // Margin sets all four sides to 14 mm, and the next call then lowers only the bottom
            // to 10 mm; in the reverse order the bottom would end up at 14 mm.
            page.Margin(14, Unit.Millimetre);
            page.MarginBottom(10, Unit.Millimetre);
            page.PageColor(Colors.White);
            page.DefaultTextStyle(s => s.FontFamily(PdfSetup.FontFamilies).FontSize(BaseFontSize).FontColor(Colors.Black));
            page.Header().Element(c => Header(c, context, title));
            // Six points of vertical padding keep the content from touching the header rule and
            // the footer rule.
            page.Content().PaddingVertical(6).Element(content);
            page.Footer().Element(c => Footer(c, context));
            if (context.Demo)
            {
                // The foreground layer is drawn over the content, so the watermark covers every
                // page of a demo document, including tables and images.
                page.Foreground().Element(c => Watermark(c, context));
            }
        });
    }

    private static void Header(IContainer container, PdfDocumentContext context, string title)
    {
        CompanySettings? company = context.Company;
        container.BorderBottom(0.8f).BorderColor(Accent).PaddingBottom(4).Row(row =>
        {
            byte[]? logo = company?.Logo;
            // A null or empty logo skips both the logo cell and its 4-point spacer, so the name
            // column starts at the left edge.
            if (logo is { Length: > 0 })
            {
                // The logo is scaled to fit a 36 mm wide box no taller than 18 mm, whatever its
                // pixel size.
                row.ConstantItem(36, Unit.Millimetre).MaxHeight(18, Unit.Millimetre).AlignLeft().AlignMiddle().Image(logo).FitArea();
                row.ConstantItem(4);
            }
            row.RelativeItem().Column(column =>
            {
                if (!string.IsNullOrWhiteSpace(company?.Name))
                {
                    column.Item().Text(company.Name).Bold().FontSize(11f);
                }
                foreach (string line in CompanyLines(context, company))
                {
                    column.Item().Text(line).FontSize(SmallFontSize).FontColor(Muted);
                }
            });
            // The title cell takes its natural width but never more than 110 mm; a longer title
            // wraps instead of pushing the company column off the page.
            row.AutoItem().AlignBottom().AlignRight().MaxWidth(110, Unit.Millimetre)
                .Text(title).Bold().FontSize(TitleFontSize).FontColor(Accent);
        });
    }

    internal static IEnumerable<string> CompanyLines(PdfDocumentContext context, CompanySettings? company)
    {
        if (company is null)
        {
            yield break;
        }
        BomText text = context.Text;
        // For example, Address "Main St 1" with TaxId " 123 " gives "Main St 1 · " plus the
        // localized tax label for "123"; when both are blank the result is empty and no line is
        // yielded.
        string address = Join(" · ", company.Address, Labelled(text, "Pdf_TaxId", company.TaxId));
        if (address.Length > 0)
        {
            yield return address;
        }
        // Only the phone gets a localized label; email and website are joined as they are, in this
        // fixed order.
        string contacts = Join(" · ", Labelled(text, "Pdf_Phone", company.Phone), company.Email, company.Website);
        if (contacts.Length > 0)
        {
            yield return contacts;
        }
        string payment = Join(" · ", company.BankName, Labelled(text, "Pdf_Iban", company.Iban));
        if (payment.Length > 0)
        {
            yield return payment;
        }
    }

    private static void Footer(IContainer container, PdfDocumentContext context)
    {
        BomText text = context.Text;
        container.BorderTop(0.5f).BorderColor(Rule).PaddingTop(3)
            .DefaultTextStyle(s => s.FontSize(SmallFontSize).FontColor(Muted))
            .Row(row =>
            {
                string date = context.FormatDate(context.Date);
                // A non-empty order number selects the template with number and date; a null or
                // empty one falls back to the date-only template.
                string stamp = context.OrderNumber is { Length: > 0 } number
                    ? text.Format("Pdf_FooterOrder", number, date)
                    : text.Format("Pdf_FooterDate", date);
                row.RelativeItem().Text(stamp);
                if (context.Demo)
                {
                    // The demo marker sits between two relative items of equal weight, so it stays
                    // centred between the stamp and the page counter.
                    row.AutoItem().PaddingHorizontal(8).Text(text["Watermark_Demo"]).Bold().FontColor(Colors.Red.Medium);
                }
                row.RelativeItem().AlignRight().Text(t =>
                {
                    t.Span(text["Pdf_Page"] + " ");
                    // The page number and the total are filled in when the document is rendered,
                    // giving for example "Page 2 / 5" with the localized word for page.
                    t.CurrentPageNumber();
                    t.Span(" / ");
                    t.TotalPages();
                });
            });
    }

    private static void Watermark(IContainer container, PdfDocumentContext context)
    {
        // The large text is centred on the page and tilted by -35 degrees; its translucent colour
        // keeps the content underneath readable.
        container.AlignMiddle().AlignCenter().Rotate(-35)
            .Text(context.Text["Watermark_Demo"]).Bold().FontSize(110).FontColor(WatermarkColor);
    }

    /// <summary>Ячейка заголовка таблицы: фон, линия под ней, полужирный текст.</summary>
    public static IContainer HeaderCell(IContainer container) =>
        container.Background(HeaderFill).BorderBottom(0.6f).BorderColor(Accent)
            .PaddingVertical(3).PaddingHorizontal(3)
            .DefaultTextStyle(s => s.Bold().FontSize(8f));

    /// <summary>Ячейка строки таблицы: тонкая разделительная линия, умеренные внутренние поля.</summary>
    public static IContainer Cell(IContainer container) =>
        container.BorderBottom(0.3f).BorderColor(Rule).PaddingVertical(2.5f).PaddingHorizontal(3);

    /// <summary>
    /// Returns null for a blank value so that Join drops the whole labelled part instead of
    /// printing a label with nothing after it.
    /// </summary>
    private static string? Labelled(BomText text, string key, string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : text.Format(key, value.Trim());

    /// <summary>
    /// Skips null and whitespace parts and trims the others, so Join(" · ", " a ", null, "", "b")
    /// gives "a · b"; if all parts are blank it returns an empty string, which CompanyLines treats
    /// as no line.
    /// </summary>
    private static string Join(string separator, params string?[] parts) =>
        string.Join(separator, parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p!.Trim()));
}
