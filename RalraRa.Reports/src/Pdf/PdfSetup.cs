using System.Reflection;
using QuestPDF.Drawing;
using QuestPDF.Infrastructure;

namespace RalraRa.Reports.Pdf;

/// <summary>Шрифты PDF из ресурсов сборки. Компонента работает на чистых машинах офиса и склада,
/// где набора шрифтов ОС может не хватить на латиницу с грузинским.</summary>
public static class PdfSetup
{
    private static bool _initialized;
    private static readonly Lock Gate = new();

    /// <summary>Семейства шрифтов документов по порядку подбора: сначала латинское, затем грузинское.</summary>
    public static string[] FontFamilies { get; } = [LatinFamily, GeorgianFamily];

    public const string LatinFamily = "Noto Sans";
    public const string GeorgianFamily = "Noto Sans Georgian";

    private const string FontResourcePrefix = "RalraRa.Reports.Fonts.";

    /// <summary>Лицензия QuestPDF и реестр шрифтов: вызывается до первого документа и идемпотентна.</summary>
    public static void EnsureInitialized()
    {
        // The lock makes concurrent first calls register the fonts once, since the flag is read
        // and set inside the same lock.
        using (Gate.EnterScope())
        {
            if (_initialized)
            {
                return;
            }
            // Системные шрифты отключены: документы используют только шрифты из ресурсов сборки.
            QuestPDF.Settings.License = LicenseType.Community;
            // With system fonts off, the embedded fonts are the only source of glyphs, so the same
            // document looks the same on every machine.
            QuestPDF.Settings.UseSystemFonts = false;
            Assembly assembly = typeof(PdfSetup).Assembly;
            List<string> fonts = assembly.GetManifestResourceNames()
                .Where(n => n.StartsWith(FontResourcePrefix, StringComparison.Ordinal)
                    && n.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (fonts.Count == 0)
            {
                // Failing here stops documents from being made with no usable font at all.
                throw new InvalidOperationException("Embedded PDF fonts are missing.");
            }
            foreach (string name in fonts)
            {
                using Stream? stream = assembly.GetManifestResourceStream(name);
                FontManager.RegisterFontFromStream(stream!);
            }
            // The flag is set only after every font is registered, so if registration throws, the
            // next call tries again.
            _initialized = true;
        }
    }
}
