/*
 * Describes a license payload's JSON shape through System.Text.Json property names, a set of
 * module identifiers, and key material. Each payload member except CompanyName is marked required
 * and must be assigned when a payload is created in code. Modules pairs string constants with a
 * read-only list built from string-table entries. KeyMaterial exposes an encoded key constant, a
 * version number and a decoded byte array.
 */
namespace App.Serialization {
    public sealed record LicensePayload {
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public required string LicenseId { get; init; }
        [System.Text.Json.Serialization.JsonPropertyName("customer")]
        public required string CustomerName { get; init; }
        [System.Text.Json.Serialization.JsonPropertyName("company")]
        public string CompanyName { get; init; }
        [System.Text.Json.Serialization.JsonPropertyName("machine")]
        public required System.Collections.Generic.IReadOnlyList<string> Machines { get; init; }
        [System.Text.Json.Serialization.JsonPropertyName("issued")]
        public required System.DateOnly IssueDate { get; init; }
        [System.Text.Json.Serialization.JsonPropertyName("major")]
        public required int MajorVersion { get; init; }
        [System.Text.Json.Serialization.JsonPropertyName("modules")]
        public required System.Collections.Generic.IReadOnlyList<string> Modules { get; init; }
    }

    public static class Modules {
        public const string Designer = "designer";
        public const string Pricing = "pricing";
        public const string Cutting = "cutting";
        public const string Reports = "reports";
        public const string Dxf = "dxf";
        /// <summary>
        /// Built once when the type initializes, from five string-table entries read in this order.
        /// </summary>
        static readonly System.Collections.Generic.IReadOnlyList<string> allModules = new ReadOnlyArray<string>(new string[] { global::Resources.StringTable.GetString37(), global::Resources.StringTable.GetString38(), global::Resources.StringTable.GetString39(), global::Resources.StringTable.GetString40(), global::Resources.StringTable.GetString41() });
        public static System.Collections.Generic.IReadOnlyList<string> AllModules => allModules;
    }

    public static class KeyMaterial {
        public const string EncodedKey = "lEFs+1vGf4ktSw2dJVUEFBbCMNN8/n77Vb5c4JDBh/0=";
        public const int KeyVersion = 1;
        /// <summary>
        /// Each read decodes the string-table entry again and returns a new array, so a caller that
        /// changes its bytes does not affect other callers. An entry that is not valid base64
        /// throws FormatException on every read.
        /// </summary>
        public static byte[] KeyBytes => System.Convert.FromBase64String(global::Resources.StringTable.GetString58());
    }
}
