// Stands in for QuestPDF (not served by any registry here): global settings, the font registry
// (fonts handed to PDFsharp through a font resolver) and the layout exception.
using PdfSharp.Fonts;
using QuestPDF.Infrastructure;

namespace QuestPDF
{
    public static class Settings
    {
        public static LicenseType? License { get; set; }

        /// <summary>When false, only fonts given to <see cref="Drawing.FontManager"/> are used.</summary>
        public static bool UseSystemFonts { get; set; } = true;
    }
}

namespace QuestPDF.Drawing
{
    /// <summary>Fonts registered by the application, by family and style.</summary>
    public static class FontManager
    {
        private static readonly Lock Gate = new();
        private static readonly Dictionary<string, Dictionary<(bool Bold, bool Italic), byte[]>> Families =
            new(StringComparer.OrdinalIgnoreCase);
        private static readonly List<string> Order = [];

        static FontManager() => GlobalFontSettings.FontResolver = new Resolver();

        /// <summary>Registers a TrueType font under the family and style its own tables name.</summary>
        public static void RegisterFontFromStream(Stream stream)
        {
            ArgumentNullException.ThrowIfNull(stream);
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            byte[] data = copy.ToArray();
            (string family, bool bold, bool italic) = TrueType.Describe(data);
            using (Gate.EnterScope())
            {
                if (!Families.TryGetValue(family, out var faces))
                {
                    Families[family] = faces = [];
                    Order.Add(family);
                }
                faces[(bold, italic)] = data;
            }
        }

        /// <summary>The first of <paramref name="wanted"/> that is registered, else the first registered family.</summary>
        internal static string Pick(IEnumerable<string>? wanted)
        {
            using (Gate.EnterScope())
            {
                foreach (string name in wanted ?? [])
                {
                    if (Families.ContainsKey(name))
                    {
                        return Families.Keys.First(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
                    }
                }
                return Order.Count > 0
                    ? Order[0]
                    : throw new Exceptions.DocumentLayoutException("No font is registered.");
            }
        }

        private sealed class Resolver : IFontResolver
        {
            public FontResolverInfo? ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                using (Gate.EnterScope())
                {
                    if (!Families.TryGetValue(familyName, out var faces))
                    {
                        return null;
                    }
                    // A missing bold or italic face is drawn from the regular one, emboldened or slanted.
                    foreach (var (bold, italic) in new[] { (isBold, isItalic), (isBold, false), (false, isItalic), (false, false) })
                    {
                        if (faces.ContainsKey((bold, italic)))
                        {
                            return new FontResolverInfo($"{familyName}|{bold}|{italic}", isBold && !bold, isItalic && !italic);
                        }
                    }
                    return new FontResolverInfo($"{familyName}|{faces.Keys.First().Bold}|{faces.Keys.First().Italic}");
                }
            }

            public byte[]? GetFont(string faceName)
            {
                string[] parts = faceName.Split('|');
                using (Gate.EnterScope())
                {
                    return Families.TryGetValue(parts[0], out var faces)
                        && faces.TryGetValue((bool.Parse(parts[1]), bool.Parse(parts[2])), out byte[]? data) ? data : null;
                }
            }
        }
    }

    /// <summary>Reads a TrueType font's family name (name table) and style bits (head table).</summary>
    internal static class TrueType
    {
        public static (string Family, bool Bold, bool Italic) Describe(byte[] font)
        {
            int tables = U16(font, 4);
            int name = -1, head = -1;
            for (int i = 0; i < tables; i++)
            {
                int record = 12 + 16 * i;
                string tag = System.Text.Encoding.ASCII.GetString(font, record, 4);
                int offset = (int)U32(font, record + 8);
                if (tag == "name") name = offset;
                if (tag == "head") head = offset;
            }
            if (name < 0 || head < 0)
            {
                throw new ArgumentException("Not a TrueType font.");
            }
            int macStyle = U16(font, head + 44);
            int count = U16(font, name + 2), strings = name + U16(font, name + 4);
            string? family = null;
            for (int i = 0; i < count && family is null; i++)
            {
                int r = name + 6 + 12 * i;
                int platform = U16(font, r), nameId = U16(font, r + 6), length = U16(font, r + 8), offset = U16(font, r + 10);
                if (nameId == 1 && platform == 3)
                {
                    family = System.Text.Encoding.BigEndianUnicode.GetString(font, strings + offset, length);
                }
                else if (nameId == 1 && platform == 1)
                {
                    family = System.Text.Encoding.Latin1.GetString(font, strings + offset, length);
                }
            }
            return (family ?? "Font", (macStyle & 1) != 0, (macStyle & 2) != 0);
        }

        private static int U16(byte[] b, int i) => (b[i] << 8) | b[i + 1];
        private static uint U32(byte[] b, int i) => (uint)((b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3]);
    }
}

namespace QuestPDF.Drawing.Exceptions
{
    /// <summary>Content that cannot be laid out: an element larger than a page, or endless content.</summary>
    public class DocumentLayoutException(string message) : Exception(message);
}
